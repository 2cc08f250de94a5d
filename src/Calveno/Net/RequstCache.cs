using System.Collections.Generic;

namespace Calveno.Net
{
    /// <summary>One group's queue: status is 1 while one of its requests runs.</summary>
    public class RequstCache
    {
        public int status;
        public List<HttpRequest> queue = new List<HttpRequest>();
    }
}
