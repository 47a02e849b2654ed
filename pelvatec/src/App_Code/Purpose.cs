/*
 * Holds a record with an integer id, a name, an integer Encryption value and an integer Sequence,
 * each kept in a plain property that stores any value without checks.
 */
namespace pelvatec.App_Code
{
    public sealed class Purpose
    {

        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private int _encryption;
        public int Encryption
        {
            get { return _encryption; }
            set { _encryption = value; }
        }
        private int _sequence;
        public int Sequence
        {
            get { return _sequence; }
            set { _sequence = value; }
        }
        /// <summary>
        /// Returns Name unchanged, so an instance whose Name was never set gives null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
