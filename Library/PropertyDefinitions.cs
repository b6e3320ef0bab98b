/*
 * Defines a fixed set of Exchange property definitions as static fields, built once when the class
 * is first used and then shared by every caller. Five shapes appear: PropertyTag pairs a bare tag
 * number with a MAPI value type, PropertyId pairs a number with a standard property set,
 * PropertyName pairs a resolved name with the internet-headers set, and CustomPropertyName and
 * CustomPropertyId take their set from a resolved string instead. Every name and custom set string
 * comes from StringResolver.GetString during type initialization, so an exception there leaves the
 * whole class unusable for the rest of the process. The class has no methods; it only supplies
 * these values to other code.
 */
using global::System;
using global::System.Globalization;
using global::System.IO;
using global::System.Linq;
using global::System.Net;
using global::System.Runtime.CompilerServices;
using global::System.Security.Cryptography;
using global::System.Text;
using global::System.Threading;
using global::System.Xml;
using global::System.Xml.Schema;
using global::System.Xml.Serialization;
using global::Independentsoft.Exchange;

/// <summary>
/// Sealed and without instance members, so it is used only through its static fields. With no
/// static constructor, the runtime may run the field initializers at any point before the first
/// field access, and it runs them in the order they are written. No initializer reads another
/// field, so reordering fields changes no value; it would only matter if one initializer began to
/// depend on another.
/// </summary>
internal sealed class PropertyDefinitions
{
	/// <summary>
	/// Static but not readonly, like the four PropertyId fields after it: an assignment anywhere in
	/// the assembly replaces this shared instance for every later reader, whereas the fields from
	/// SubjectPrefixTag on can only be set during type initialization.
	/// </summary>
	public static global::Independentsoft.Exchange.PropertyTag DisplayNameTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 12289, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// Pairs number 32851 with the Address standard set and String type; CommonLongIdB below keeps
	/// the same set and type with 32773, so the two differ only by Id, and swapping the numbers
	/// would swap which property each field addresses.
	/// </summary>
	public static global::Independentsoft.Exchange.PropertyId CommonLongIdA = new global::Independentsoft.Exchange.PropertyId()
	{
		Id = 32851, Set = global::Independentsoft.Exchange.StandardPropertySet.Address, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static global::Independentsoft.Exchange.PropertyId CommonLongIdB = new global::Independentsoft.Exchange.PropertyId()
	{
		Id = 32773, Set = global::Independentsoft.Exchange.StandardPropertySet.Address, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// CommonIntegerIdA and CommonIntegerIdB use adjacent numbers in the Address set, 32853 and
	/// 32852, and both carry BinaryArray as their Type; they are the only BinaryArray definitions
	/// in the class, so values read through them are arrays of binary blobs rather than single
	/// integers.
	/// </summary>
	public static global::Independentsoft.Exchange.PropertyId CommonIntegerIdA = new global::Independentsoft.Exchange.PropertyId()
	{
		Id = 32853, Set = global::Independentsoft.Exchange.StandardPropertySet.Address, Type = global::Independentsoft.Exchange.MapiPropertyType.BinaryArray
	};

	public static global::Independentsoft.Exchange.PropertyId CommonIntegerIdB = new global::Independentsoft.Exchange.PropertyId()
	{
		Id = 32852, Set = global::Independentsoft.Exchange.StandardPropertySet.Address, Type = global::Independentsoft.Exchange.MapiPropertyType.BinaryArray
	};

	/// <summary>
	/// Every field from here to the end is readonly, so its reference is fixed once type
	/// initialization finishes. SubjectPrefixTag and NormalizedSubjectTag use consecutive tag
	/// numbers, 3102 and 3103, both typed String.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag SubjectPrefixTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 3102, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag NormalizedSubjectTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 3103, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// RecipientTypeTag and RecipientEmailTag are consecutive bare tags, 100 and 101, both String;
	/// neither names a property set, so the tag number and type alone identify each one.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag RecipientTypeTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 100, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag RecipientEmailTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 101, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// FlagStatusTag (65, Binary) and AddressTypeTag (66, String) are adjacent numbers with
	/// different types, which shows that each field sets its Type on its own rather than deriving
	/// it from the tag number.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag FlagStatusTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 65, Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag AddressTypeTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 66, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// OriginalSenderTag (3097, Binary) and OriginalSenderEmailTag (3098, String) form another
	/// adjacent pair whose types differ.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag OriginalSenderTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 3097, Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag OriginalSenderEmailTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 3098, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// First of the Appointment-set definitions; across the class their numbers run from 33281
	/// (LocationId) to 33370 (IsMeetingId), and their types mix Integer, Boolean, SystemTime,
	/// String and Binary.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId ReminderTimeId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33303, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	public static readonly global::Independentsoft.Exchange.PropertyId ReminderSignalTimeId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33321, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	public static readonly global::Independentsoft.Exchange.PropertyId ReminderDueTimeId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33304, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	/// <summary>
	/// Meeting-set definitions use small numbers, here 38 and elsewhere 26, 5, 10, 3 and 35.
	/// ThreadTagA also uses 38, but it is a bare tag without a set, so the two fields are separate
	/// definitions and editing one does not affect the other.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId EntryIdId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Meeting, Id = 38, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	/// <summary>
	/// The only StringArray definition in the class; it shares the Address set with the four fields
	/// at the top but uses number 32995.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId ContentClassId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Address, Id = 32995, Type = global::Independentsoft.Exchange.MapiPropertyType.StringArray
	};

	/// <summary>
	/// PriorityTag (3095, Boolean), ImportanceTagA (3591, Integer) and SensitivityTag (99, Boolean)
	/// are bare tags; the later ImportanceIdA and SensitivityIdA are Meeting-set PropertyIds of
	/// type Binary, so each name stem maps to two unrelated definitions.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag PriorityTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 3095, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag ImportanceTagA = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 3591, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag SensitivityTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 99, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	/// <summary>
	/// Number 33367 in the Appointment set, typed Boolean.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId ReminderSetId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33367, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	/// <summary>
	/// LocationId, LocationUriId and LocationAddressId take three consecutive Appointment numbers,
	/// 33281, 33282 and 33283, all Integer; BusyStatusId continues the run at 33284.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId LocationId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33281, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	public static readonly global::Independentsoft.Exchange.PropertyId LocationUriId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33282, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	public static readonly global::Independentsoft.Exchange.PropertyId LocationAddressId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33283, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	/// <summary>
	/// AppointmentEndId (33369) sits directly below IsMeetingId (33370), the highest Appointment
	/// number here, but the two differ in type, Integer against Boolean.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId AppointmentEndId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33369, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	/// <summary>
	/// CreationTimeId is a Meeting-set PropertyId and CreationDateTag a bare tag (12296); both
	/// carry SystemTime. Number 26 here also appears on BodyTag, again without conflict because one
	/// has a set and the other does not.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId CreationTimeId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Meeting, Id = 26, Type = global::Independentsoft.Exchange.MapiPropertyType.SystemTime
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag CreationDateTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 12296, Type = global::Independentsoft.Exchange.MapiPropertyType.SystemTime
	};

	/// <summary>
	/// Appointment number 33299, typed Integer.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId StartTimeId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33299, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	/// <summary>
	/// ReminderCountId (33294) and AllDayId (33293) are adjacent Appointment numbers, both typed
	/// SystemTime, declared in descending order.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId ReminderCountId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33294, Type = global::Independentsoft.Exchange.MapiPropertyType.SystemTime
	};

	public static readonly global::Independentsoft.Exchange.PropertyId AllDayId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33293, Type = global::Independentsoft.Exchange.MapiPropertyType.SystemTime
	};

	/// <summary>
	/// Appointment number 33284, one above LocationAddressId, typed Integer.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId BusyStatusId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33284, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	/// <summary>
	/// Appointment number 33315, typed Boolean.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId ReminderDelayId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33315, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	/// <summary>
	/// SearchKeyId (5) and ColorId (10) are Meeting-set definitions, both Boolean.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId SearchKeyId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Meeting, Id = 5, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	public static readonly global::Independentsoft.Exchange.PropertyId ColorId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Meeting, Id = 10, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	/// <summary>
	/// First of the Common-set definitions; their numbers span 34054 to 34071, with AddressBookId
	/// at the low end, typed Boolean.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId AddressBookId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Common, Id = 34054, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	/// <summary>
	/// Highest Appointment number in the class, 33370, typed Boolean.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId IsMeetingId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33370, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	/// <summary>
	/// Appointment number 33302, typed Binary; MeetingStateId below takes 33301 with type Boolean.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId ResponseStatusId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33302, Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};

	/// <summary>
	/// ExpandedNamesId (34071) and ExpandedPathId (34070) are adjacent Common-set numbers declared
	/// in descending order, both SystemTime.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId ExpandedNamesId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Common, Id = 34071, Type = global::Independentsoft.Exchange.MapiPropertyType.SystemTime
	};

	public static readonly global::Independentsoft.Exchange.PropertyId ExpandedPathId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Common, Id = 34070, Type = global::Independentsoft.Exchange.MapiPropertyType.SystemTime
	};

	/// <summary>
	/// ReplyToTag (3590, SystemTime) is one below ImportanceTagA (3591, Integer); like the other
	/// bare tags it has no set.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag ReplyToTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 3590, Type = global::Independentsoft.Exchange.MapiPropertyType.SystemTime
	};

	/// <summary>
	/// Bare tag 57, typed SystemTime.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag ConversationTopicTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 57, Type = global::Independentsoft.Exchange.MapiPropertyType.SystemTime
	};

	public static readonly global::Independentsoft.Exchange.PropertyId MeetingStateId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33301, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	/// <summary>
	/// Appointment number 33328, the only String-typed Appointment definition here.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId ReminderFlagId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Appointment, Id = 33328, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// ImportanceIdA (3) and SensitivityIdA (35) are Meeting-set PropertyIds of type Binary,
	/// separate from the bare ImportanceTagA and SensitivityTag defined earlier.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId ImportanceIdA = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Meeting, Id = 3, Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};

	public static readonly global::Independentsoft.Exchange.PropertyId SensitivityIdA = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Meeting, Id = 35, Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};

	/// <summary>
	/// Bare tag 98, typed Integer, next to SensitivityTag at 99 and RecipientTypeTag at 100.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag PrimaryNameTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 98, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	/// <summary>
	/// Tag 23809 is the largest bare tag number in the class; typed String.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag AttachmentFlagTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 23809, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// Common-set number 34068, typed Boolean.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyId CustomDataId = new global::Independentsoft.Exchange.PropertyId()
	{
		Set = global::Independentsoft.Exchange.StandardPropertySet.Common, Id = 34068, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	/// <summary>
	/// CustomPropertyName: both the property name and its set come from StringResolver.GetString at
	/// type initialization. CommonNameCustomA and CommonNameCustomB pass the same set key and
	/// differ only in the name key, so changing that shared set key would need editing both.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyName CommonNameCustomA = new global::Independentsoft.Exchange.CustomPropertyName()
	{
		Name = StringResolver.GetString(1588504922), Set = StringResolver.GetString(1588494063), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.CustomPropertyName CommonNameCustomB = new global::Independentsoft.Exchange.CustomPropertyName()
	{
		Name = StringResolver.GetString(1588504905), Set = StringResolver.GetString(1588494063), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// CommonCustomFlagA and CommonCustomFlagB share a second set key; A is the only Long-typed
	/// definition in the class while B is String, so the pair differs in both name and type.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyName CommonCustomFlagA = new global::Independentsoft.Exchange.CustomPropertyName()
	{
		Name = StringResolver.GetString(1588504888), Set = StringResolver.GetString(1588493977), Type = global::Independentsoft.Exchange.MapiPropertyType.Long
	};

	public static readonly global::Independentsoft.Exchange.CustomPropertyName CommonCustomFlagB = new global::Independentsoft.Exchange.CustomPropertyName()
	{
		Name = StringResolver.GetString(1588504879), Set = StringResolver.GetString(1588493977), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// AttendeeTag (3613) and SecurityTag (61) are bare String tags.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag AttendeeTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 3613, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag SecurityTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 61, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// CustomPropertyId: a numeric Id within a set named by a resolved string. Every CustomId
	/// field, A through N, passes the same key 1588504859, so a change to that set means editing
	/// fourteen initializers; their Ids range from 35329 (CustomIdH) to 35400 (CustomIdL).
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdA = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35364, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// PropertyName: a resolved name inside the fixed InternetHeaders set. NamedPropA through
	/// NamedPropL all use that set and String type and differ only in their name keys; they are
	/// interleaved with the CustomId fields, which changes nothing since no field reads another.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropA = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505072), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// CustomIdB (35351) and CustomIdC below (35352) are consecutive Ids and the only Integer-typed
	/// CustomIds.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdB = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35351, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropB = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505053), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdC = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35352, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropC = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505016), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// CustomIdD (35337, Binary), CustomIdE (35335, String) and CustomIdF (35336, String) share the
	/// resolved set and differ in Id and type.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdD = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35337, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};

	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdE = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35335, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdF = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35336, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// Id 35348 in the resolved set, typed String.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdG = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35348, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropD = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588504993), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// CustomIdH (35329) is the lowest custom Id and one of two Binary CustomIds, alongside
	/// CustomIdD; CustomIdI and CustomIdJ follow at 35330 and 35331, both String.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdH = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35329, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropE = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588504974), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdI = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35330, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropF = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505192), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdJ = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35331, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropG = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505162), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// Id 35333 in the resolved set; CustomIdN later takes 35334, so the run continues up to
	/// CustomIdE at 35335.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdK = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35333, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropH = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505141), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// Id 35400, the highest custom Id, typed String.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdL = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35400, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropI = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505105), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// Id 35357 in the resolved set, typed String.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdM = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35357, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropJ = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505328), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// Last CustomPropertyId; Id 35334, typed String, the same set key as the thirteen before it.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.CustomPropertyId CustomIdN = new global::Independentsoft.Exchange.CustomPropertyId()
	{
		Id = 35334, Set = StringResolver.GetString(1588504859), Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// NamedPropK and NamedPropL are the two last InternetHeaders names and appear back to back,
	/// with no CustomId between them.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropK = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505308), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyName NamedPropL = new global::Independentsoft.Exchange.PropertyName()
	{
		Name = StringResolver.GetString(1588505273), Set = global::Independentsoft.Exchange.StandardPropertySet.InternetHeaders, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// Bare tag 26, typed String.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag BodyTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 26, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	/// <summary>
	/// ThreadTagA (38) and ThreadTagB (54) are Integer bare tags; ThreadTagC (4115) is Binary and
	/// ThreadTagD (43) is Boolean, so the four differ in both number and type.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag ThreadTagA = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 38, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag ThreadTagB = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 54, Type = global::Independentsoft.Exchange.MapiPropertyType.Integer
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag ThreadTagC = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 4115, Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};

	/// <summary>
	/// Bare tag 4096, typed String, one above SyncTagA at 4095.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag PathTag = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 4096, Type = global::Independentsoft.Exchange.MapiPropertyType.String
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag ThreadTagD = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 43, Type = global::Independentsoft.Exchange.MapiPropertyType.Boolean
	};

	/// <summary>
	/// SyncTagA (4095) and SyncTagB (4091) close the class as Binary bare tags; like every field
	/// from SubjectPrefixTag on, they are readonly and built during type initialization.
	/// </summary>
	public static readonly global::Independentsoft.Exchange.PropertyTag SyncTagA = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 4095, Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};

	public static readonly global::Independentsoft.Exchange.PropertyTag SyncTagB = new global::Independentsoft.Exchange.PropertyTag()
	{
		Tag = 4091, Type = global::Independentsoft.Exchange.MapiPropertyType.Binary
	};
}
