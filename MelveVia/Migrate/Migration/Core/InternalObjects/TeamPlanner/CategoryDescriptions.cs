/*
 * Holds up to twenty-five category description strings in numbered slots, Category1 through
 * Category25, each a plain property over its own field. No slot depends on another, and nothing
 * validates or trims the text. There is no indexer or collection, so code that wants slot n must
 * name the matching property explicitly.
 */
namespace MelveVia.Migrate.Migration.Core.InternalObjects.TeamPlanner
{
    public class CategoryDescriptions
    {
        /// <summary>
        /// None of the twenty-five fields has an initializer, so each slot reads null, not an empty
        /// string, until something assigns it.
        /// </summary>
        private string category1;
        private string category2;
        private string category3;
        private string category4;
        private string category5;
        private string category6;
        private string category7;
        private string category8;
        private string category9;
        private string category10;
        private string category11;
        private string category12;
        private string category13;
        private string category14;
        private string category15;
        private string category16;
        private string category17;
        private string category18;
        private string category19;
        private string category20;
        private string category21;
        private string category22;
        private string category23;
        private string category24;
        private string category25;

        /// <summary>
        /// The only constructor takes no arguments and sets nothing, so every new instance starts
        /// with all twenty-five slots null and is filled through the setters afterwards.
        /// </summary>
        public CategoryDescriptions()
        {
        }
        /// <summary>
        /// Numbering starts at 1 and there is no Category0, so code mapping a zero-based index i
        /// must use the property numbered i + 1; for example, index 0 maps to Category1.
        /// </summary>
        public string Category1
        {
            get
            {
                return category1;
            }

            // The setter stores whatever it receives, including null, empty or repeated text, and
            // the getter returns it unchanged; the same description may sit in several slots.
            set
            {
                category1 = value;
            }
        }
        /// <summary>
        /// Each property touches only its own field, so setting Category2 leaves Category1 and
        /// every later slot as it was.
        /// </summary>
        public string Category2
        {
            get
            {
                return category2;
            }

            set
            {
                category2 = value;
            }
        }
        public string Category3
        {
            get
            {
                return category3;
            }

            set
            {
                category3 = value;
            }
        }
        public string Category4
        {
            get
            {
                return category4;
            }

            set
            {
                category4 = value;
            }
        }
        public string Category5
        {
            get
            {
                return category5;
            }

            set
            {
                category5 = value;
            }
        }
        public string Category6
        {
            get
            {
                return category6;
            }

            set
            {
                category6 = value;
            }
        }
        public string Category7
        {
            get
            {
                return category7;
            }

            set
            {
                category7 = value;
            }
        }
        public string Category8
        {
            get
            {
                return category8;
            }

            set
            {
                category8 = value;
            }
        }
        public string Category9
        {
            get
            {
                return category9;
            }

            set
            {
                category9 = value;
            }
        }
        /// <summary>
        /// Two-digit names are not zero-padded, so an ordinal sort of the property names puts
        /// Category10 before Category2.
        /// </summary>
        public string Category10
        {
            get
            {
                return category10;
            }

            set
            {
                category10 = value;
            }
        }
        public string Category11
        {
            get
            {
                return category11;
            }

            set
            {
                category11 = value;
            }
        }
        public string Category12
        {
            get
            {
                return category12;
            }

            set
            {
                category12 = value;
            }
        }
        public string Category13
        {
            get
            {
                return category13;
            }

            set
            {
                category13 = value;
            }
        }
        public string Category14
        {
            get
            {
                return category14;
            }

            set
            {
                category14 = value;
            }
        }
        public string Category15
        {
            get
            {
                return category15;
            }

            set
            {
                category15 = value;
            }
        }
        public string Category16
        {
            get
            {
                return category16;
            }

            set
            {
                category16 = value;
            }
        }
        public string Category17
        {
            get
            {
                return category17;
            }

            set
            {
                category17 = value;
            }
        }
        public string Category18
        {
            get
            {
                return category18;
            }

            set
            {
                category18 = value;
            }
        }
        public string Category19
        {
            get
            {
                return category19;
            }

            set
            {
                category19 = value;
            }
        }
        public string Category20
        {
            get
            {
                return category20;
            }

            set
            {
                category20 = value;
            }
        }
        public string Category21
        {
            get
            {
                return category21;
            }

            set
            {
                category21 = value;
            }
        }
        public string Category22
        {
            get
            {
                return category22;
            }

            set
            {
                category22 = value;
            }
        }
        public string Category23
        {
            get
            {
                return category23;
            }

            set
            {
                category23 = value;
            }
        }
        public string Category24
        {
            get
            {
                return category24;
            }

            set
            {
                category24 = value;
            }
        }
        /// <summary>
        /// Category25 is the last slot, and nothing here loops over the slots, so a twenty-sixth
        /// description would need its own field and property.
        /// </summary>
        public string Category25
        {
            get
            {
                return category25;
            }

            set
            {
                // Assigning null here returns the slot to its initial state.
                category25 = value;
            }
        }
    }
}
