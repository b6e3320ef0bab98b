using MelveVia.Migrate.Migration.Core.Enums;
using Interop.GroupwareTypeLibrary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.GroupWise
{
	class GroupWiseFolderUtil
	{
		public static FolderLocation GetFolderLocationFromType(FolderTypeConstants folderType)
		{
			switch (folderType)
			{
				case FolderTypeConstants.gfMailbox:
					return FolderLocation.MailBox;
				case FolderTypeConstants.gfPublicFolder:
					return FolderLocation.Public;
				default:
					return FolderLocation.Private;
			}
		}

		/// <summary>
		/// Iterates through parent folders and calls the given action delegate until no more parents can be resolved.
		/// 
		/// CollectParentFolderNames releases all COM objects except for the folder given by its argument.
		/// </summary>
		/// <param name="folder"></param>
		/// <param name="processFolderAction"></param>
		public static void CollectParentFolderNames(Folder6 folder, Action<Folder6> processFolderAction)
		{
			var parents = new List<Folder6>();
			try
			{
				parents.Add((Folder6)folder.ParentFolder);
				// The loop ends when a parent is null, or when reading ParentFolder throws at the
				// top of the tree. The catch treats that throw as normal termination.
				while (parents.Last() != null)
				{
					processFolderAction(parents.Last());
					parents.Add((Folder6)parents.Last().ParentFolder);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// Every parent fetched is released, including one that was in use when the action
				// threw.
				for (int i = 0; i < parents.Count; i++)
				{
					ComObjectReleaseUtil.Release(parents[i]);
				}
			}
		}
	}
}
