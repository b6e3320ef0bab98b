/*
 * Plain mutable data classes that nest the details of a conference. InternalConferenceData holds
 * an id, notes, a signature, a list of entry points, a solution and parameters. The solution
 * carries a name, an icon URI and a key that holds only a type string, and the parameters lead
 * through an add-on holder to a string dictionary. No class here initialises or checks its
 * members, so every string, list, dictionary and nested object stays null until it is assigned.
 * All properties are virtual, so a subclass can override any getter or setter.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalConferenceData
    {
        private string conferenceId;
        private InternalConferenceSolution conferenceSolution;
        private IList<InternalEntryPoint> entryPoints;
        private string notes;
        private string signature;
        private InternalConferenceParameters parameters;

        public InternalConferenceData() { }

        public virtual string ConferenceId
        {
            get => conferenceId; 
            set => conferenceId = value;
        }
        
        public virtual InternalConferenceSolution ConferenceSolution
        {
            get => conferenceSolution; 
            set => conferenceSolution = value;
        }
        
        /// <summary>
        /// The setter stores the given list reference itself, so the caller and this object share
        /// one list and later changes to it show up here.
        /// </summary>
        public virtual IList<InternalEntryPoint> EntryPoints
        {
            get => entryPoints;
            set => entryPoints = value;
        }
        
        public virtual string Notes
        {
            get => notes;
            set => notes = value;
        }
        
        public virtual string Signature
        {
            get => signature;
            set => signature = value;
        }

        public virtual InternalConferenceParameters Parameters
        {
            get => parameters;
            set => parameters = value;
        }
    }

    /// <summary>
    /// Wraps only the add-on holder, so reaching the dictionary takes
    /// Parameters.AddOnParameters.Parameters, and any step along that path may be null.
    /// </summary>
    public class InternalConferenceParameters
    {
        private InternalConferenceParametersAddOnParameters addOnParameters;

        public InternalConferenceParameters() { }

        public virtual InternalConferenceParametersAddOnParameters AddOnParameters
        {
            get => addOnParameters; 
            set => addOnParameters = value; 
        }
    }

    public class InternalConferenceParametersAddOnParameters
    {
        private IDictionary<string, string> parameters;

        public InternalConferenceParametersAddOnParameters() { }

        /// <summary>
        /// Typed as the IDictionary interface, so any implementation can be assigned, and it is
        /// stored as given.
        /// </summary>
        public virtual IDictionary<string, string> Parameters
        {
            get => parameters; 
            set => parameters = value; 
        }
    }
    
     public class InternalConferenceSolution
    {
        private InternalConferenceSolutionKey key;
        private string name;
        private string iconUri;

        public InternalConferenceSolution() { }

        /// <summary>
        /// Key is an object holding a type string rather than a plain string, so reading the type
        /// needs a null check on Key first.
        /// </summary>
        public virtual InternalConferenceSolutionKey Key
        {
            get => key; 
            set => key = value; 
        }
        
        public virtual string Name
        {
            get => name; 
            set => name = value; 
        }
        
        public virtual string IconUri
        {
            get => iconUri; 
            set => iconUri = value; 
        }
    }

    public class InternalConferenceSolutionKey
    {
        private string type;

        public InternalConferenceSolutionKey() { }

        public virtual string Type
        {
            get => type;
            set => type = value;
        }
    }
}
