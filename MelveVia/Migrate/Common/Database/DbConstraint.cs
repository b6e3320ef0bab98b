/*
 * Holds one column condition: a column name, a comparison value, an operator string and an
 * optional collating sequence. The constants are the operator and collation strings callers can
 * assign, but the setters accept any string.
 */
namespace MelveVia.Migrate.Common.Database
{
    public class DbConstraint
    {
        public const string OperatorEqual = "=";
        public const string OperatorNotEqual = "<>";
        public const string OperatorGreaterThan = ">";
        public const string OperatorLessThan = "<";
        public const string CollatingSequenceNoCase = "NOCASE";

        private string name;
        private object value;
        private string collatingSequence;
        /// <summary>
        /// Defaults to "=", so a constraint with only Name and Value set compares for equality.
        /// </summary>
        private string op = OperatorEqual;

        public DbConstraint()
        {
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public object Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public string CollatingSequence
        {
            get
            {
                return collatingSequence;
            }
            set
            {
                collatingSequence = value;
            }
        }

        public string Operator
        {
            get
            {
                return op;
            }
            set
            {
                op = value;
            }
        }
    }
}
