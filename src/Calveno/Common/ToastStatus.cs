/*
 * An enum with no named members; its default is 0.
 */
namespace Calveno.Common
{
    public enum ToastStatus
    {
    }
}
