/*
 * Attribute attaching one or more path strings to a class, each readable through path.
 */
using System;
namespace Calveno.UI {
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class UIMonoAttribute : Attribute
    {
        public string path { get; }

        public UIMonoAttribute(string path)
        {
            this.path = path;
        }
    }
}
