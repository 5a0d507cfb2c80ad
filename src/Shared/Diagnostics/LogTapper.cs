/*
 * Taps log4net output for a while: CaptureTo adds a ScopeAppender to the root of the repository
 * that Logger lives in, the appender hands each event's text to the scope, and the returned Tap
 * removes the appender and closes it, which closes the scope.
 */
using System;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace Octopus.Shared.Diagnostics
{
    public static class LogTapper
    {
        /// <summary>
        /// Mirrors into the scope every line logged through log4net until the result is disposed.
        /// </summary>
        public static IDisposable CaptureTo(ILogScope scope)
        {
            var hierarchy = (Hierarchy) log4net.LogManager.GetRepository(typeof(Logger).Assembly);
            var appender = new ScopeAppender(scope);
            hierarchy.Root.AddAppender(appender);
            // log4net treats an unconfigured hierarchy as disabled and drops every event, so
            // without this the appender gets nothing when no other configuration has run.
            hierarchy.Configured = true;
            return new Tap(hierarchy, appender);
        }

        class ScopeAppender : AppenderSkeleton
        {
            readonly ILogScope scope;

            public ScopeAppender(ILogScope scope)
            {
                this.scope = scope;
            }

            protected override void Append(LoggingEvent loggingEvent)
            {
                var text = loggingEvent.RenderedMessage;
                // The exception's ToString, stack trace included, goes on a new line after the
                // message.
                if (loggingEvent.ExceptionObject != null)
                    text += Environment.NewLine + loggingEvent.ExceptionObject;
                scope.Log(text);
            }

            protected override void OnClose()
            {
                scope.Close();
            }
        }

        class Tap : IDisposable
        {
            readonly Hierarchy hierarchy;
            readonly ScopeAppender appender;

            public Tap(Hierarchy hierarchy, ScopeAppender appender)
            {
                this.hierarchy = hierarchy;
                this.appender = appender;
            }

            public void Dispose()
            {
                // Removing first stops new events; Close then runs OnClose, which closes the
                // scope.
                hierarchy.Root.RemoveAppender(appender);
                appender.Close();
            }
        }
    }
}
