/*
 * Reads a Takeout HTML manifest with HtmlAgilityPack and builds a tree of manifest items for the
 * element with id service-details-DRIVE. Each "table-row" element is walked in turn. Its
 * "file-leaf" children become File items under the current parent, and "extracted-folder" buttons
 * become Directory items. The "extracted-child" div that follows a button supplies that
 * directory's files and nested folders, recursively. Exceptions while loading or parsing are
 * logged and give null. GetAllFolders and GetLongestPathLength then query the finished tree
 * through AllDirectories, LongestPathNodes and FullPath.
 */
using MelveVia.Migrate.Common;
using HtmlAgilityPack;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Migration.Google.Takeout
{
	public class GoogleTakeoutManifestHelper
	{
		private static readonly Logger logger = LogManager.GetLogger("GoogleTakeoutManifestHelper");

		public static IGoogleTakeoutManifestItem ParseTakeoutManifest(string manifestFileName)
		{
			ThrowIf.Argument.IsNull(manifestFileName, nameof(manifestFileName));
			// A missing file returns null instead of throwing, and the stream is closed once
			// parsing finishes.
			var info = new FileInfo(manifestFileName);
			if (!info.Exists)
				return null;

			using (var stream = info.OpenRead())
			{
				return ParseTakeoutManifest(stream);
			}
		}
		public static IGoogleTakeoutManifestItem ParseTakeoutManifest(Stream manifestFileStream)
		{
			ThrowIf.Argument.IsNull(manifestFileStream, nameof(manifestFileStream));
			GoogleTakeoutManifestItem manifestItem = null;
			try
			{
				var htmlDoc = new HtmlDocument();
				htmlDoc.Load(manifestFileStream);

				// A manifest without the Drive section element gives null.
				var driveNode = htmlDoc.GetElementbyId("service-details-DRIVE");
				if (driveNode != null)
				{
					manifestItem = ParseNode(driveNode);
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Could not parse the takeout manifest");
			}

			return manifestItem;
		}

		private static GoogleTakeoutManifestItem ParseNode(HtmlNode parent)
		{
			if (parent == null)
				return null;

			// The root is an unnamed Directory, so GetAllFolders skips it because its name is
			// empty.
			var ret = new GoogleTakeoutManifestItem()
			{
				Name = "",
				ChildItems = new List<GoogleTakeoutManifestItem>(),
				Type = GoogleTakeoutManifestItemType.Directory
			};

			if (parent.ChildNodes.Count > 0)
			{
				// Descendants() searches the whole subtree, so every table-row, nested or not, is
				// parsed with the root as its header.
				var trParents = parent.Descendants().Where(
					nd => nd.HasClass("table-row"));
				if (trParents.Any())
				{
					ParseTableRows(trParents, ret);
				}
			}

			return ret;
		}

		private static void ParseTableRows(IEnumerable<HtmlNode> trParents, IGoogleTakeoutManifestItem header)
		{
			foreach (var trParent in trParents)
			{
				ParseTableRow(trParent, header);
			}
		}

		private static void ParseTableRow(HtmlNode trParent, IGoogleTakeoutManifestItem header)
		{
			if (trParent == null)
				return;

			// Only direct children are checked here; leaves deeper down are reached through the
			// extracted-child handling.
			var fileLeafs = trParent.ChildNodes.Where(
				nd => nd.HasClass("file-leaf"));
			if (fileLeafs.Any())
			{
				ParseFileLeaf(fileLeafs, header);
			}

			ParseNestedExtractedFiles(GetNestedTrParents(trParent), header);
		}

		private static void ParseFileLeaf(IEnumerable<HtmlNode> nodes, IGoogleTakeoutManifestItem header)
		{
			if (nodes == null || header == null)
				return;

			foreach (var fileLeaf in nodes)
			{
				var fileName = GetFileName(fileLeaf);
				if (!string.IsNullOrEmpty(fileName))
				{
					var fileNode = new GoogleTakeoutManifestItem
					{
						Type = GoogleTakeoutManifestItemType.File,
						Name = fileName,
						Parent = header
					};
					// Items are added only when the parent has a ChildItems list; File items
					// themselves get none.
					header.ChildItems?.Add(fileNode);
				}

			}
		}

		private static void ParseNestedExtractedFiles(IEnumerable<HtmlNode> nodes, IGoogleTakeoutManifestItem parent)
		{
			if (nodes == null || parent == null)
				return;

			// directoryNode carries over between iterations, so each extracted-child div attaches
			// to the nearest named button before it. A div before any such button has a null
			// target, and ParseFileLeaf and the recursion then add nothing.
			GoogleTakeoutManifestItem directoryNode = null;
			foreach (var extractedChild in nodes)
			{
				if (extractedChild.Name.Equals("button") && extractedChild.HasClass("extracted-folder"))
				{
					var name = GetExtractedFileName(extractedChild);
					// A button without extracted-folder-name text creates no directory, so the div
					// after it fills the previous directory instead.
					if (!string.IsNullOrEmpty(name))
					{
						 directoryNode = new GoogleTakeoutManifestItem
						{
							Type = GoogleTakeoutManifestItemType.Directory,
							ChildItems = new List<GoogleTakeoutManifestItem>(),
							Name = name,
							Parent = parent
						};
						parent.ChildItems?.Add(directoryNode);
					}
				}
				else if (extractedChild.Name.Equals("div") && extractedChild.HasClass("extracted-child") && extractedChild.HasChildNodes)
				{
					// append the file leafs
					var fileLeafs = extractedChild.ChildNodes.Where(nd => nd.HasClass("file-leaf"));

					ParseFileLeaf(fileLeafs, directoryNode);

					// were there any other dirs under this node?
					var plNodes = GetNestedTrParents(extractedChild);
					// The recursion handles folders nested inside this div, with the current
					// directory as their parent.
					if (plNodes.Any())
					{
						// This node contains extracted-folder link nodes
						ParseNestedExtractedFiles(plNodes, directoryNode);
					}
				}
			}
		}

		private static IEnumerable<HtmlNode> GetNestedTrParents(HtmlNode parent)
		{
			// Only the class is checked here; ParseNestedExtractedFiles also checks for the button
			// or div element name.
			return parent.ChildNodes.Where(
				nd => nd.HasClass("extracted-folder") || 
				nd.HasClass("extracted-child"));
		}

		private static string GetExtractedFileName(HtmlNode node)
		{
			if (node == null)
				return null;

			return node.Descendants().FirstOrDefault(nd => nd.HasClass("extracted-folder-name"))?.InnerText;
		}

		private static string GetFileName(HtmlNode node)
		{
			if (node == null)
				return null;
			string innerText = null;

			// The name prefers extracted-file-name text and falls back to takeout-resource-link
			// text when the first is missing or empty. For a parent node, only its first file-leaf
			// child is read.
			if (node.HasClass("file-leaf"))
			{
				// we are working through the 'file-leaf' directly, we want to return columns that have the 
				// extracted file name.
				innerText = node.ChildNodes?.FirstOrDefault(nd => nd.HasClass("extracted-file-name"))?.InnerText;
				if (string.IsNullOrEmpty(innerText))
					innerText = node.ChildNodes?.FirstOrDefault(nd => nd.HasClass("takeout-resource-link"))?.InnerText;
			}
			else if (node.ChildNodes.Any(nd => nd.HasClass("file-leaf")))
			{
				// we are working through a parent node, so we are looking inside its first file leaf.
				var n = node.ChildNodes.Where(nd => nd.HasClass("file-leaf")).FirstOrDefault();

				if (n != null)
				{
					innerText = n.ChildNodes.FirstOrDefault(nd => nd.HasClass("extracted-file-name"))?.InnerText;
					if(string.IsNullOrEmpty(innerText))
					{
						innerText = n.ChildNodes.FirstOrDefault(nd => nd.HasClass("takeout-resource-link"))?.InnerText;
					}
				}
			}

			return innerText;
		}

		public static List<string> GetAllFolders(IGoogleTakeoutManifestItem node)
		{
			if (node == null)
				return null;

			// A tree with no directories returns null rather than an empty list.
			var directories = node.AllDirectories().ToList();
			if (!directories.Any())
				return null;

			var ret = new List<string>();
			foreach (var directory in directories)
			{
				if (directory == null || string.IsNullOrEmpty(directory.Name))
					continue;

				ret.Add(directory.FullPath);
			}

			return ret;
		}

		public static Tuple<int, string> GetLongestPathLength(IGoogleTakeoutManifestItem node)
		{
			if (node == null)
				return new Tuple<int, string>(0, string.Empty);

			// The method takes the children of each node from LongestPathNodes and keeps the child
			// whose FullPath is longest, starting from an unnamed placeholder.
			var nodes = node.LongestPathNodes().Select(a => a.ChildItems).ToList();
			if (nodes == null)
				return new Tuple<int, string>(0, string.Empty);

			var longest = new GoogleTakeoutManifestItem { Name = "" };
			
			foreach (var manifestItems in nodes)
			{
				if (manifestItems == null || manifestItems.Count == 0)
					continue;

				foreach (var manifestItem in manifestItems)
				{
					// The strict comparison means that, on equal lengths, the first item seen is
					// kept.
					if (manifestItem.FullPath.Length > longest.FullPath.Length)
					{
						longest = manifestItem;
					}
				}
			}

			return longest != null ? 
				new Tuple<int, string>(longest.FullPath.Length, longest.FullPath) : 
				new Tuple<int, string>(0, string.Empty);
		}
	}
}
