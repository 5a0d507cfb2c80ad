/*
 * Creates one Feed document per source Feed row and records each source-id-to-document-id mapping
 * in context.Feeds for later step imports. All rows are collected first, then stored and tracked
 * in one session with a single SaveChanges. No existing feed is matched, so every row becomes a
 * new document.
 */
using System;
using System.Collections.Generic;
using Octopus.Core.Model;
using Raven.Client;

namespace Octopus.Tools.Migration
{
    public class FeedImporter : IImporter
    {
        readonly ISourceDataProvider sourceDataProvider;
        readonly Func<IDocumentSession> sessionFactory;

        public FeedImporter(ISourceDataProvider sourceDataProvider, Func<IDocumentSession> sessionFactory)
        {
            this.sourceDataProvider = sourceDataProvider;
            this.sessionFactory = sessionFactory;
        }

        public void Import(ImportContext context)
        {
            using (var session = sessionFactory())
            {
                var feeds = ReadFeeds();
                foreach (var imported in feeds)
                {
                    // Store assigns the feed's Id, which the tracking call on the next line needs.
                    session.Store(imported.Item);
                    context.Feeds.TrackImportedDocument(imported.Item.Id, imported.SourceId);
                }

                session.SaveChanges();
            }
        }

        List<Imported<Feed>> ReadFeeds()
        {
            var feeds = new List<Imported<Feed>>();
            sourceDataProvider.Read("Feed", reader =>
            {
                while (reader.Read())
                {
                    var name = reader.Get<string>("Name");
                    var feedUri = reader.Get<string>("FeedUri");
                    var username = reader.Get<string>("Username");
                    var password = reader.Get<string>("Password");

                    var feed = new Feed(name, feedUri);
					// Credentials are copied only when a username is present. A blank or
					// whitespace username leaves both username and password unset even if a
					// password exists. The password text is copied into EncryptedPassword
					// unchanged.
					if (!string.IsNullOrWhiteSpace(username))
                    {
                        feed.Username = username;
                        feed.EncryptedPassword = password;
                    }
                    feeds.Add(new Imported<Feed>(reader.Id, feed));
                }
            });
            return feeds;
        }
    }
}
