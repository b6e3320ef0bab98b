/*
 * Plain data holder for an entry point's type, label, URI, feature list and its various codes
 * (access code, meeting code, passcode, password, PIN and region code). It has no persistence base
 * and no validation. Every property is virtual, so a subclass can change how a value is read or
 * stored.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalEntryPoint
    {
        #region Private Variables
        private string accessCode;
        private IList<string> entryPointFeatures;
        private string entryPointType;
        private string label;
        private string meetingCode;
        private string passcode;
        private string password;
        private string pin;
        private string regionCode;
        private string uri;
        #endregion

        #region Constructor
        /// <summary>
        /// All fields stay at their defaults, so every string and EntryPointFeatures start as null
        /// until set.
        /// </summary>
        public InternalEntryPoint()
        {
        }
        #endregion

        #region Public Properties
        public virtual string AccessCode
        { 
            get { return accessCode; }
            set { accessCode = value; }
        }

        /// <summary>
        /// The setter stores the caller's list reference, so later changes to that list show
        /// through this property.
        /// </summary>
        public virtual IList<string> EntryPointFeatures 
        { 
            get { return entryPointFeatures; }
            set { entryPointFeatures = value; }
        }

        public virtual string EntryPointType 
        { 
            get { return entryPointType; }
            set { entryPointType = value; }
        }

        public virtual string Label 
        { 
            get { return label; }
            set { label = value; }
        }

        public virtual string MeetingCode 
        { 
            get { return meetingCode; }
            set { meetingCode = value; }
        }

        public virtual string Passcode 
        { 
            get { return passcode; }
            set { passcode = value; }
        }

        public virtual string Password 
        { 
            get { return password; }
            set { password = value; }
        }

        public virtual string Pin 
        { 
            get { return pin; }
            set { pin = value; }
        }

        public virtual string RegionCode 
        { 
            get { return regionCode; }
            set { regionCode = value; }
        }

        public virtual string Uri 
        { 
            get { return uri; }
            set { uri = value; }
        }
        #endregion
    }
}
