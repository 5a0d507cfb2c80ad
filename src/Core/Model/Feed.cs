namespace Octopus.Core.Model
{
    /// <summary>
    /// A package feed that package steps take their packages from.
    /// </summary>
    public class Feed
    {
        public Feed(string name, string feedUri)
        {
            Name = name;
            FeedUri = feedUri;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string FeedUri { get; set; }
        public string Username { get; set; }
        public string EncryptedPassword { get; set; }
    }
}
