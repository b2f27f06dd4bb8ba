
/*
 * Carries a name, an operator and a value as three strings, each marked for serialization.
 */
namespace AutoMate.Plugins.Email.Data
{
    [SerializableClass]
    public class Property
    {
        [SerializableProperty]
        public string Name { get; set; }

        /// <summary>
        /// Any string is accepted here, since no set of operators is enforced.
        /// </summary>
        [SerializableProperty]
        public string Operator { get; set; }

        [SerializableProperty]
        public string Value { get; set; }
    }
}
