/*
 * Builds the list of mail, calendar, contact and task folders from an XML folder listing and hands
 * out slices of it by folder type. LoadFolders walks the tree recursively through LoadSubFolders,
 * which classifies each folder with GetBasicFolderType from its path, its view attribute and its
 * parent's type. Folders of Unknown type are not stored, but their children are still visited;
 * Ignored folders are dropped together with everything below them. Each stored folder gets an
 * escaped URL under the base URL, a display name from BuildFolderName and its grants from GetAcls.
 * The Get*Folders methods filter the accumulated list, so LoadFolders must run before them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;
using NLog;

internal sealed class ZimbraFolderLoader
{
	private string _url;
	private Configuration _configuration;
	/// <summary>
	/// Accumulates across LoadFolders calls; only SetFolders replaces it.
	/// </summary>
	private List<ZimbraFolder> _zimbraFolders = new List<ZimbraFolder>();

	public ZimbraFolderLoader(Configuration config, string url)
	{
		this._configuration = config;
		this._url = url;
	}

	private static Logger Logger = LogManager.GetLogger(ResourceStrings.aqt(844188949));

	/// <summary>
	/// The mail slice includes ordinary user folders and the derived spam, trash and hidden-sent
	/// classes.
	/// </summary>
	public List<ZimbraFolder> GetMailFolders()
	{
		return this.ListSystemFolders(new List<BasicFolderType>
		{
			BasicFolderType.Inbox,
			BasicFolderType.VirtualSpamItems,
			BasicFolderType.UserFolder,
			BasicFolderType.VirtualTray,
			BasicFolderType.SentItems,
			BasicFolderType.HiddenSentItems,
			BasicFolderType.DeletedItems,
			BasicFolderType.VirtualTrash,
			BasicFolderType.DraftItems
		});
	}

	public List<ZimbraFolder> GetCalendarFolders()
	{
		return this.ListSystemFolders(new List<BasicFolderType>
		{
			BasicFolderType.CalendarUserCalendar,
			BasicFolderType.VirtualSharedCalendarItems
		});
	}

	public List<ZimbraFolder> GetContactFolders()
	{
		return this.ListSystemFolders(new List<BasicFolderType>
		{
			BasicFolderType.ContactsAddress,
			BasicFolderType.VirtualSharedContactItems
		});
	}

	public List<ZimbraFolder> GetTaskFolders()
	{
		return this.ListSystemFolders(new List<BasicFolderType>
		{
			BasicFolderType.TaskContainer,
			BasicFolderType.VirtualSharedTaskItems
		});
	}

	public List<ZimbraFolder> GetFolders()
	{
		return this._zimbraFolders;
	}

	public void SetFolders(List<ZimbraFolder> zimbraFolders)
	{
		this._zimbraFolders = zimbraFolders;
	}

	public void LoadFolders(string xmlFolders)
	{
		XNamespace xnamespace = ResourceStrings.aqt(844185836);
		// Every child of each matching container element is a top-level entry. It starts with an
		// empty parent path and Unknown as its parent type.
		foreach (XElement xelement in XDocument.Parse(xmlFolders).Descendants(xnamespace + ResourceStrings.aqt(844188942)))
		{
			foreach (XElement element in xelement.Elements())
			{
				this.LoadSubFolders(element, string.Empty, BasicFolderType.Unknown);
			}
		}
	}

	private void LoadSubFolders(XElement key, string parentPath, BasicFolderType parentBasicFolderType)
	{
		// Elements with any other local name are skipped together with their whole subtree.
		if (key.Name.LocalName.Equals(ResourceStrings.aqt(844188966)) || key.Name.LocalName.Equals(ResourceStrings.aqt(844189013)))
		{
			string folderName = key.GetStringAttribute(ResourceStrings.aqt(844187600));
			string view = key.GetStringAttribute(ResourceStrings.aqt(844189022));
			// For example, parent path "A" and name "B" give "A", the fixed separator and "B". At
			// the top level the path is the name alone.
			string path = (string.IsNullOrEmpty(parentPath) ? string.Empty : (parentPath + ResourceStrings.aqt(844188995))) + folderName;
			BasicFolderType basicFolderType = this.GetBasicFolderType(path, view, parentBasicFolderType);
			if (basicFolderType.Equals(BasicFolderType.Unknown))
			{
				// The Unknown folder's own name is not passed on. Its children start over with an
				// empty path and inherit the type of this folder's parent.
				if (key.HasElements)
				{
					foreach (XElement subFolderKey in key.Elements())
					{
						this.LoadSubFolders(subFolderKey, string.Empty, parentBasicFolderType);
					}
				}
			}
			else
			{
				// An Ignored folder is not stored, and its children are never visited.
				if (!basicFolderType.Equals(BasicFolderType.Ignored))
				{
					// Each segment of the unescaped path passed down by the recursion is escaped here,
					// as is the last segment.
					string separator = ResourceStrings.aqt(844188995);
					string encodedPath = (string.IsNullOrEmpty(parentPath) ? string.Empty : (string.Join(separator, parentPath.Split(new string[] { separator }, StringSplitOptions.None).Select((string s) => Uri.EscapeDataString(s))) + separator)) + Uri.EscapeDataString(folderName);
					ZimbraFolder item = new ZimbraFolder(this._configuration)
					{
						BasePath = this._url,
						Path = path,
						EncodedPath = encodedPath,
						Name = this.BuildFolderName(path),
						FolderType = basicFolderType,
						Url = this._url + encodedPath,
						FolderId = key.GetStringAttribute(ResourceStrings.aqt(844187463)),
						Owner = key.GetStringAttribute(ResourceStrings.aqt(844189003)),
						UuId = key.GetStringAttribute(ResourceStrings.aqt(844189055)),
						Acls = this.GetAcls(key.RemoveNs())
					};
					this._zimbraFolders.Add(item);
					if (key.HasElements)
					{
						foreach (XElement key3 in key.Elements())
						{
							// Children receive this folder's type, which GetBasicFolderType uses
							// to carry the inbox, trash and sent classes down the tree.
							this.LoadSubFolders(key3, path, basicFolderType);
						}
					}
				}
			}
		}
	}

	private List<ZimbraAcl> GetAcls(XElement key)
	{
		// A grant belongs to the nearest folder or link above it, so the grants of nested
		// subfolders are left to those subfolders.
		return (from x in key.Descendants(ResourceStrings.aqt(844189024))
		where x.Ancestors().First((XElement a) => a.Name.LocalName.Equals(ResourceStrings.aqt(844188966)) || a.Name.LocalName.Equals(ResourceStrings.aqt(844189013))) == key
		select new ZimbraAcl
		{
			// UserId and permission come from two attributes of each grant. The permission string
			// is translated by ZimbraAcl.GetPermissions.
			UserId = x.GetStringAttribute(ResourceStrings.aqt(844191769)),
			Permission = ZimbraAcl.GetPermissions(x.GetStringAttribute(ResourceStrings.aqt(844189152)))
		}).ToList<ZimbraAcl>();
	}

	/// <summary>
	/// The five paths that GetBasicFolderType maps to Inbox, SentItems, DeletedItems, DraftItems
	/// and TaskContainer get an empty name. Otherwise at most one of four leading prefixes is
	/// removed, tested in order, by cutting 6, 5, 6 or 6 characters.
	/// </summary>
	private string BuildFolderName(string path)
	{
		string result;
		if (path.Equals(ResourceStrings.aqt(844189332)) || path.Equals(ResourceStrings.aqt(844189336)) || path.Equals(ResourceStrings.aqt(844189325)) || path.Equals(ResourceStrings.aqt(844189361)) || path.Equals(ResourceStrings.aqt(844189348)))
		{
			result = string.Empty;
		}
		else
		{
			if (path.StartsWith(ResourceStrings.aqt(844189352)))
			{
				path = path.Substring(6);
			}
			else
			{
				if (path.StartsWith(ResourceStrings.aqt(844189407)))
				{
					path = path.Substring(5);
				}
				else
				{
					if (path.StartsWith(ResourceStrings.aqt(844189379)))
					{
						path = path.Substring(6);
					}
					else
					{
						if (path.StartsWith(ResourceStrings.aqt(844189430)))
						{
							path = path.Substring(6);
						}
					}
				}
			}
			result = path;
		}
		return result;
	}

	/// <summary>
	/// The first matching test wins, so order matters. Exact paths for special folders come first,
	/// then inherited classes, then the view attribute; anything left with an unrecognised
	/// non-empty view is Ignored.
	/// </summary>
	private BasicFolderType GetBasicFolderType(string path, string view, BasicFolderType dlBasicFolderType)
	{
		BasicFolderType result;
		// This path maps to Unknown, so LoadSubFolders skips the folder but descends into it.
		if (path.Equals(ResourceStrings.aqt(844189413)))
		{
			result = BasicFolderType.Unknown;
		}
		else
		{
			if (path.Equals(ResourceStrings.aqt(844189205)))
			{
				result = BasicFolderType.Ignored;
			}
			else
			{
				if (path.Equals(ResourceStrings.aqt(844189332)))
				{
					result = BasicFolderType.Inbox;
				}
				else
				{
					if (path.Equals(ResourceStrings.aqt(844189348)))
					{
						result = BasicFolderType.TaskContainer;
					}
					else
					{
						// Checked before any view test, so every folder below the inbox, at any
						// depth and of any view, becomes VirtualSpamItems. For example, a child of
						// the inbox gets it from its Inbox parent, and a grandchild gets it from
						// its VirtualSpamItems parent.
						if (dlBasicFolderType.Equals(BasicFolderType.Inbox))
						{
							result = BasicFolderType.VirtualSpamItems;
						}
						else
						{
							if (dlBasicFolderType.Equals(BasicFolderType.VirtualSpamItems))
							{
								result = BasicFolderType.VirtualSpamItems;
							}
							else
							{
								if (path.Equals(ResourceStrings.aqt(844189214)))
								{
									result = BasicFolderType.ContactsAddress;
								}
								else
								{
									if (view.Equals(ResourceStrings.aqt(844186139)))
									{
										result = BasicFolderType.VirtualSharedContactItems;
									}
									else
									{
										if (view.Equals(ResourceStrings.aqt(844186340)))
										{
											result = BasicFolderType.VirtualSharedTaskItems;
										}
										else
										{
											if (path.Equals(ResourceStrings.aqt(844189361)))
											{
												result = BasicFolderType.DraftItems;
											}
											else
											{
												if (path.Equals(ResourceStrings.aqt(844189325)))
												{
													result = BasicFolderType.DeletedItems;
												}
												else
												{
													// The same inheritance applies to the trash: its
													// direct children and all deeper levels become
													// VirtualTrash.
													if (dlBasicFolderType.Equals(BasicFolderType.DeletedItems))
													{
														result = BasicFolderType.VirtualTrash;
													}
													else
													{
														if (dlBasicFolderType.Equals(BasicFolderType.VirtualTrash))
														{
															result = BasicFolderType.VirtualTrash;
														}
														else
														{
															if (path.Equals(ResourceStrings.aqt(844189336)))
															{
																result = BasicFolderType.SentItems;
															}
															else
															{
																// Subfolders of the sent folder, and their own
																// subfolders, become HiddenSentItems.
																if (dlBasicFolderType.Equals(BasicFolderType.SentItems))
																{
																	result = BasicFolderType.HiddenSentItems;
																}
																else
																{
																	if (dlBasicFolderType.Equals(BasicFolderType.HiddenSentItems))
																	{
																		result = BasicFolderType.HiddenSentItems;
																	}
																	else
																	{
																		if (path.Equals(ResourceStrings.aqt(844189199)))
																		{
																			result = BasicFolderType.CalendarUserCalendar;
																		}
																		else
																		{
																			// The user-calendar class is not inherited, so a
																			// subfolder of the user calendar is judged by the
																			// view tests.
																			if (view.Equals(ResourceStrings.aqt(844186345)))
																			{
																				result = BasicFolderType.VirtualSharedCalendarItems;
																			}
																			else
																			{
																				// Two view values and a missing view count as
																				// ordinary user folders.
																				if (view.Equals(ResourceStrings.aqt(844186121)) || view.Equals(ResourceStrings.aqt(844189244)) || string.IsNullOrEmpty(view))
																				{
																					result = BasicFolderType.UserFolder;
																				}
																				else
																				{
																					result = BasicFolderType.Ignored;
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns a new list. Folders of Unknown or Ignored type were never stored, so they cannot
	/// appear.
	/// </summary>
	private List<ZimbraFolder> ListSystemFolders(List<BasicFolderType> systemTypes)
	{
		return this._zimbraFolders.Where((ZimbraFolder x) => systemTypes.Contains(x.FolderType)).ToList<ZimbraFolder>();
	}

	/// <summary>
	/// The folder name and a location derived from its type are passed to
	/// FolderNameUtils.AllowFolderMigration.
	/// </summary>
	public bool IsMigrationAllowed(ZimbraFolder folder)
	{
		return FolderNameUtils.AllowFolderMigration(this._configuration, folder.Name, FolderNameUtils.GetFolderLocationFromBasicFolderType(folder.FolderType));
	}
}
