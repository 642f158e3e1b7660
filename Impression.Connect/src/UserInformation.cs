namespace Impression.Connect
{
    /// <summary>
    /// Holds information about the Impression user logged in via the Impression Connect API.
    /// </summary>
    public class UserInformation
    {
        public string Username { get; set; }

        public string Rights { get; set; }

        /// <summary>
        /// Both values are stored as given, with no checks.
        /// </summary>
        protected internal UserInformation(string username, string rights)
        {
            Username = username;
            Rights = rights;
        }
    }
}
