/*
 * Holds one attachment's name as a single settable string.
 */
namespace AutoMate.Plugins.Email.Data
{
	public class AttachFile
	{
		public string Name { get; set; }
	}
}
