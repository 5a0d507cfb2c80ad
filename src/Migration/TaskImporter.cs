/*
 * Copies task rows from the source "Task" table into the document store, skipping rows named
 * "Health", and stores each task's output as a gzip-compressed attachment. For each row it builds
 * a Task, stores it, tries to attach the output as validated XML and falls back to plain text if
 * that throws, then records the old-to-new id mapping in context.Tasks. Tasks are committed with
 * one SaveChanges at the end, while each attachment is sent through DatabaseCommands as soon as it
 * is built.
 */
namespace Octopus.Tools.Migration
{
    using System;
    using System.Data;
    using System.IO;
    using System.IO.Compression;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using Core.Model;
    using Raven.Client;
    using Octopus.Shared.Activities;
    using Raven.Json.Linq;

    public class TaskImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly Func<IDocumentSession> sessionFactory;

        public TaskImporter(ISourceDataProvider sourceDataProvider, Func<IDocumentSession> sessionFactory)
        {
            this.sourceDataProvider = sourceDataProvider;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            using (var session = sessionFactory())
            {
                sourceDataProvider.Read("Task", reader =>
                {
                    while (reader.Read())
                    {
                        var name = reader.Get<string>("Name");
                        if (name == "Health")
                            continue;

                        var description = reader.Get<string>("Description");
                        var arguments = reader.Get<string>("Arguments");
                        var queueTime = reader.Get<DateTime>("QueueTime");
                        var lastUpdatedTime = reader.Get<DateTime?>("LastUpdatedTime");
                        var completedTime = reader.Get<DateTime?>("CompletedTime");
                        var state = reader.Get<string>("State");
                        var errorMessage = reader.Get<string>("ErrorMessage");
                        var output = reader.Get<string>("Output");
                        var processorId = reader.Get<Guid>("ProcessorId");

                        // The source spelling is rewritten to match the TaskState name; Enum.Parse
                        // throws on any state with no matching member, or on null, which ends the
                        // import.
                        if (state == "Cancelled")
                            state = "Canceled";

                        var task = new Octopus.Core.Model.Task(name, description, arguments, queueTime)
                            {
                                LastUpdatedTime = lastUpdatedTime,
                                CompletedTime = completedTime,
                                State = (TaskState) Enum.Parse(typeof (TaskState), state),
                                ErrorMessage = errorMessage,
                                ProcessorId = processorId
                            };
                        // Store runs before the attachment and tracking steps, which read values
                        // of the stored task such as its Id.
                        session.Store(task);

                        // Any exception from the XML path, including invalid XML or a null output
                        // string, sends the output to the plain-text path instead.
                        try
                        {
                            AttachOutputAsXml(output, session, task);
                        }
                        catch (Exception)
                        {
                            AttachOutputAsPlainText(output, session, task);
                        }

                        context.Tasks.TrackImportedDocument(task.Id, reader.Id);
                    }
                });

                session.SaveChanges();
            }
        }

        private static void AttachOutputAsXml(string output, IDocumentSession session, Octopus.Core.Model.Task task)
        {
            // The same spelling rewrite is applied to the output text before it is checked and
            // stored.
            output = output.Replace("Cancelled", "Canceled");

            // Assert the XML is valid
            using (var memoryStream = new MemoryStream(Encoding.Unicode.GetBytes(output)))
            using (var xmlTextReader = new XmlTextReader(memoryStream) { XmlResolver = null })
            {
                // Deserializing into ActivityElement only checks that the output is valid XML of
                // that shape; the result is discarded and the output string itself is stored,
                // while XmlResolver = null keeps external resources from being resolved.
                var serializer = new XmlSerializer(typeof(ActivityElement));
                serializer.Deserialize(xmlTextReader);
            }

            var metadata = new RavenJObject()
            {
                {"ContentType", "text/xml"}
            };

            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen is true so disposing the writer and gzip stream flushes the compressed
                // data without closing memoryStream, which is then rewound and uploaded.
                using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
                using (var streamWriter = new StreamWriter(gzipStream))
                {
                    streamWriter.WriteLine(output);
                }
                memoryStream.Seek(0, SeekOrigin.Begin);
                // The attachment goes under the task's LogFileAttachmentKey with a null etag and
                // the content-type metadata.
                session.Advanced.DatabaseCommands.PutAttachment(task.LogFileAttachmentKey, null, memoryStream, metadata);
            }
        }

        private static void AttachOutputAsPlainText(string output, IDocumentSession session, Octopus.Core.Model.Task task)
        {
            var metadata = new RavenJObject()
            {
                {"ContentType", "text/plain"}
            };

            // Same compression and upload as the XML path, with the content type set to
            // text/plain.
            var memoryStream = new MemoryStream();
            using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            using (var streamWriter = new StreamWriter(gzipStream))
            {
                streamWriter.WriteLine(output);
            }
            memoryStream.Seek(0, SeekOrigin.Begin);
            session.Advanced.DatabaseCommands.PutAttachment(task.LogFileAttachmentKey, null, memoryStream, metadata);
        }
    }
}
