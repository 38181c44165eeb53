/*
 * Reads a player's id and username from the "id" and "username" keys and writes them back under
 * the same keys; SelfUser builds on it.
 */
using AlreNor.Libs.JSON;

namespace AlreNor.Services.MetaGame
{
    /// <summary>
    /// Another player, as the server lists them.
    /// </summary>
    public class User : JSONBasedClass
    {
        public User()
        {
        }

        /// <summary>
        /// Fills the fields at construction; the parameterless constructor leaves them null until
        /// Init.
        /// </summary>
        public User(JSONObject json)
        {
            Init(json);
        }

        public string Id { get; private set; }
        public string Username { get; private set; }

        public override void Init(JSONObject json)
        {
            Id = json["id"];
            Username = json["username"];
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                { "id", Id },
                { "username", Username }
            };
        }
    }
}
