/*
 * String constants for response kinds; DoGet and endRequest compare HttpRequest.dataType against
 * them.
 */
namespace Calveno.Net {
    public class HttpDataType {
        public const string TEXT = "TEXT";
        public const string BYTES = "BYTES";
        public const string ZJSON = "ZJSON";
        public const string TEXTURE = "TEXTURE";
        public const string DOWNLOAD_FILE = "FILE";
    }
}
