/*
 * Carries the state needed to import one message into a chat space: the target space, sender and
 * thread, the message and any attachment, and the Drive importer and chat service wrapper it will
 * use. Each Get and Set pair only reads or writes a field with no checks, so nulls are accepted.
 * Fields that are never set keep their defaults: null references, false and the enum's zero value.
 */
using System.Collections.Concurrent;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using Google.Apis.HangoutsChat.v1;
using Google.Apis.HangoutsChat.v1.Data;
using NLog;

namespace MelveVia.Migrate.Migration.Google;

internal sealed class SpaceMessageImportRecord
{
	private string spaceId;

	private string senderId;

	private string threadKey;

	private InternalSpaceMessageAttachment attachment;

	private Message message;

	private bool isDirect;

	private GoogleDriveFileImporter itemInfo;

	private SpaceUserTypeEnum userType;

	/// <summary>
	/// Nullable, so null stands for a value not yet known, as distinct from true and false.
	/// </summary>
	private bool? hasMore;

	private IGoogleHangoutsServiceWrapper chatService;

	public string GetSpaceId()
	{
		return spaceId;
	}

	public void SetSpaceId(string value)
	{
		spaceId = value;
	}

	public string GetSenderId()
	{
		return senderId;
	}

	public void SetSenderId(string value)
	{
		senderId = value;
	}

	public string GetThreadKey()
	{
		return threadKey;
	}

	public void SetThreadKey(string value)
	{
		threadKey = value;
	}

	public InternalSpaceMessageAttachment GetAttachment()
	{
		return attachment;
	}

	public void SetAttachment(InternalSpaceMessageAttachment value)
	{
		attachment = value;
	}

	public Message GetMessage()
	{
		return message;
	}

	public void SetMessage(Message value)
	{
		message = value;
	}

	public bool GetIsDirect()
	{
		return isDirect;
	}

	public void SetIsDirect(bool value)
	{
		isDirect = value;
	}

	public GoogleDriveFileImporter GetItemInfo()
	{
		return itemInfo;
	}

	public void SetItemInfo(GoogleDriveFileImporter value)
	{
		itemInfo = value;
	}

	public SpaceUserTypeEnum GetUserType()
	{
		return userType;
	}

	public void SetUserType(SpaceUserTypeEnum value)
	{
		userType = value;
	}

	public bool? GetHasMore()
	{
		return hasMore;
	}

	public void SetHasMore(bool? value)
	{
		hasMore = value;
	}

	public IGoogleHangoutsServiceWrapper GetChatService()
	{
		return chatService;
	}

	public void SetChatService(IGoogleHangoutsServiceWrapper value)
	{
		chatService = value;
	}
}
