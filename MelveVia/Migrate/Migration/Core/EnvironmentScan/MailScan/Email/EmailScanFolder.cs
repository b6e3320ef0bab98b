using System;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

/// <summary>
/// Represents a folder for Email statistics.
/// </summary>
public class EmailScanFolder : IEquatable<EmailScanFolder>
{
   /// <summary>
   /// Gets or sets the key.
   /// </summary>
   /// <value>
   /// The key.
   /// </value>
   public string Key { get; set; }

   /// <summary>
   /// Gets or sets the name.
   /// </summary>
   /// <value>
   /// The name.
   /// </value>
   public string Name { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether this <see cref="EmailScanFolder" /> is subfolder.
   /// </summary>
   /// <value>
   ///   <c>true</c> if subfolder; otherwise, <c>false</c>.
   /// </value>
   public bool IsSubFolderOfInbox { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether this instance is reserved.
   /// </summary>
   /// <value>
   ///   <c>true</c> if this instance is reserved; otherwise, <c>false</c>.
   /// </value>
   public bool IsReserved { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether this <see cref="EmailScanFolder" /> is shared.
   /// </summary>
   /// <value>
   ///   <c>true</c> if shared; otherwise, <c>false</c>.
   /// </value>
   public bool IsShared { get; set; }

   /// <summary>
   /// Indicates whether the current object is equal to another object of the same type.
   /// </summary>
   /// <param name="other">An object to compare with this object.</param>
   /// <returns><c>True</c> if the current object is equal to <paramref name="other" />; otherwise, <c>false</c>.</returns>
   public bool Equals(EmailScanFolder other)
   {
      // Identity is the Key alone, with an ordinal comparison; two folders with the same Key but
      // different Name or flags are equal, so a HashSet keeps only the first.
      return other != null && string.Equals(Key, other.Key);
   }

   /// <summary>Determines whether the specified object is equal to the current object.</summary>
   /// <param name="obj">The object to compare with the current object.</param>
   /// <returns>
   ///   <see langword="true" /> if the specified object  is equal to the current object; otherwise, <see langword="false" />.</returns>
   public override bool Equals(object obj)
   {
      if (obj is null) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The exact type must match, so a derived-type instance never equals a base EmailScanFolder
      // even with the same Key.
      return obj.GetType() == GetType() && Equals((EmailScanFolder)obj);
   }

   /// <summary>Serves as the default hash function.</summary>
   /// <returns>A hash code for the current object.</returns>
   public override int GetHashCode()
   {
      // Must hash on Key only to stay consistent with Equals; a null Key hashes to 0, and two null
      // Keys compare equal.
      return Key?.GetHashCode() ?? 0;
   }
}
