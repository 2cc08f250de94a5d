/*
 * Wraps one string payload and formats it for logging through ToString.
 */
namespace Calveno.Net
{
	/// <summary>
	/// Socket data.
	/// </summary>
	public class SocketIOData
	{
		public string data { get; set; }

		public SocketIOData(string data)
		{
			this.data = data;
		}

		public override string ToString()
		{
			return string.Format("[SocketIOData: data={0}]", data);
		}
	}
}
