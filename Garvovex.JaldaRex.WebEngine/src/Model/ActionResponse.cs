/*
 * A generic envelope pairing a status code and message with a payload.
 */
namespace Garvovex.JaldaRex.WebEngine.Model {
	public class ActionResponse<T>
	{
		public int Code { get; set; }
		public string Message { get; set; }
		public T Result;
	}
}
