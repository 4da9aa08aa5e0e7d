/*
 * String constants for response types. Unsync maps to "REMOVESYNC", not to its own name.
 */
namespace SharedCore.Models.Response
{
    public static class ResponseType
    {
        public const string Error = "ERROR";
        public const string Info = "INFO";
        public const string Sync = "SYNC";
        public const string Unsync = "REMOVESYNC";
        public const string Id = "ID";
        public const string InfoMessages = "INFOMESSAGES";
    }
}
