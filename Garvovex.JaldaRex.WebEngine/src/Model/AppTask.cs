/*
 * A Task model extended with an App reference.
 */
namespace Garvovex.JaldaRex.WebEngine.Model {
	using NodaTime;

	public class AppTask : Task {
		public App App { get; set; }
	}
}
