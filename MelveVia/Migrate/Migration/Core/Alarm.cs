/*
 * Plain holder for an alarm's type and minute count, with string constants for the email, sms and
 * popup types; nothing here checks that AlarmType takes one of them.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class Alarm
    {

        public string AlarmType { get { return _alarmType; } set { _alarmType = value; } }

        public int AlarmMinutes { get { return _alarmMinutes; } set { _alarmMinutes = value; } }

        public const string ALARMEMAIL = "email";

        public const string ALARMSMS = "sms";

        public const string ALARMPOPUP = "popup";
        private string _alarmType;
        private int _alarmMinutes;
    }
}
