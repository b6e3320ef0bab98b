/*
 * Plain holder for a user's id, email address, given name and family name. Each property reads and
 * writes its own field with no checks, and all start null.
 */
namespace MelveVia.Migrate.Migration.Core.MaaS.Models;

public class UserProfile
{
	private string _id;
	private string _emailAddress;
	private string _givenName;
	private string _familyName;

	#region Constructors
	public UserProfile()
	{
	}
	#endregion

	#region Object Properties

	public string Id { get => _id; set => _id = value; }
	public string EmailAddress { get => _emailAddress; set => _emailAddress = value; }
	public string GivenName { get => _givenName; set => _givenName = value; }
	public string FamilyName { get => _familyName; set => _familyName = value; }

	#endregion
}
