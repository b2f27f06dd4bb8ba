/*
 * Pairs a name with a value, both marked for serialization.
 */
namespace AutoMate.Plugins.Email.Data
{
	public class NameValueData
	{
		[SerializableProperty]
		public string Name { get; set; }

		[SerializableProperty]
		public string Value { get; set; }
	}
}
