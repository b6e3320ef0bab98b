/*
 * A mutable result of one readiness check, holding an id, message, test title, status, warnings
 * and success flag, plus a ToString for logging. Nothing ties the fields together: Success is set
 * independently of Status and can disagree with it. Id starts as Guid.Empty, and the strings start
 * as null until assigned.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace MelveVia.Migrate.Common.MigrationReadiness
{
    public class BaseValidateResult
    {
        private Guid _id;
        private string _message;
        private string _testTitle;
        private TestStatus _status;
        private MigrationReadinessWarning _warnings;
        private bool _success;

        public BaseValidateResult()
        {
        }

        public Guid Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        public string Message
        {
            get
            {
                return this._message;
            }
            set
            {
                this._message = value;
            }
        }

        public string TestTitle
        {
            get
            {
                return this._testTitle;
            }
            set
            {
                this._testTitle = value;
            }
        }

        public TestStatus Status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
            }
        }

        public MigrationReadinessWarning Warnings
        {
            get
            {
                return this._warnings;
            }
            set
            {
                this._warnings = value;
            }
        }

        public bool Success
        {
            get
            {
                return this._success;
            }
            set
            {
                this._success = value;
            }
        }

        public override string ToString()
        {
            // TestTitle is left out of this text. Format "G" prints the Status name, or its number
            // when undefined. Warnings uses its own type's ToString. For example, a fresh instance
            // with Message "ok" and Success true prints an all-zero Id, Message 'ok' and Success
            // 'True'.
            return $"Id: '{Id}' Message: '{Message}', Status: '{Status.ToString("G")}', Warnings: '{Warnings}', Success: '{Success}'";
        }
    }
}
