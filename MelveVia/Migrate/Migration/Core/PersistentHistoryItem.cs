using System;
using System.Text;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class PersistentHistoryItem : InternalBase, IByteConvertible
    {
        /// <summary>
        /// Constructor. 
        /// </summary>
        public PersistentHistoryItem()
        {

        }

        /// <summary>
        /// Construct a PersistentHistoryItem with configuration, userid, and a custom id
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userId"></param>
        /// <param name="id"></param>
        public PersistentHistoryItem(Configuration configuration, string userId, string id) : base(configuration, 
            userId)
        {
            this.Id = id;
        }

        [PrimaryKey(true, true)]
        public override string Id { get; set; }

        public int ItemType { get; set; }

        public long Size { get; set; }

        public string ConfigurationId { get; set; }

        public DateTime Time { get; set; }

        [NotPersistable]
        public long Key { get; private set; }

        /// <summary>
        /// Layout is 8 bytes of Id, 1 byte of ItemType, 16 bytes of Guid, 8 bytes of Size, 8 bytes
        /// of Ticks, then the UTF-8 UserId. A user id "ab" gives 43 bytes.
        /// </summary>
        public byte[] GetBytes()
        {                     
            var bytesUser = Encoding.UTF8.GetBytes(UserId);
            // Byte order follows BitConverter, so it is the machine's native order.
            var result = new Byte[8 + 1 + 16 + 8 + 8 + bytesUser.Length];

            // Store the Id
            var idValue = long.Parse(this.Id);
            BitConverter.GetBytes(idValue).CopyTo(result, 0); // bytes [0-7] are the Id

            // ItemType must fit 0 to 255, or Convert throws OverflowException.
            result[8] = Convert.ToByte(this.ItemType);  // byte 8 is the itemType

            var configGuid = Guid.Empty;
            // An unparseable ConfigurationId is replaced by a fixed Guid instead of throwing.
            if (!Guid.TryParse(ConfigurationId, out configGuid))
            {
                // set values are not Guid.Emtpy, so this must be an error 
                configGuid = Guid.Parse("a6824021-1dd0-4b2c-962a-b240f9c7a46c");
            }

            // Store the ConfigurationId
            configGuid.ToByteArray().CopyTo(result, 9); // 16 bytes from 9 - 24

            // Store the Size
            BitConverter.GetBytes(this.Size).CopyTo(result, 25); // 8 bytes from 25 - 32

            // Store the Time as a long (binary)
            BitConverter.GetBytes(this.Time.Ticks)
                .CopyTo(result, 33); // 8 bytes from 33 - 40, store the Time as a 64bit binary value

            // Store the userID as UTF-8
            bytesUser.CopyTo(result, 41); // The rest of the bytes starting at 41 will be the userId;
            return result;
        }

        public void FromBytes(byte[] ba)
        {
            this.Key = BitConverter.ToInt64(ba, 0); // First 8 bytes are the id;
            this.Id =  this.Key.ToString();

            this.ItemType = Convert.ToInt32(ba[8]); // byte 9 is item type;

            var baGuid = new byte[16];
            Array.Copy(ba, 9, baGuid, 0, 16); // next 16 bytes are configurationId
            this.ConfigurationId = new Guid(baGuid).ToString();
            
            this.Size = BitConverter.ToInt64(ba, 25); // next 8 bytes is Size
            // Ticks are read back as UTC without any local offset conversion.
            this.Time = new DateTime(BitConverter.ToInt64(ba, 33), DateTimeKind.Utc); // next 8 bytes is Time in binary, convert to DateTime
            
            // Input shorter than 41 bytes gives a negative array length and throws.
            baGuid = new Byte[ba.Length - 41];
            Array.Copy(ba, 41, baGuid, 0, baGuid.Length);
            UserId = Encoding.UTF8.GetString(baGuid); // rest of string is userId
        }


        public static PersistentHistoryItem GetItemFromBytes(byte[] ba)
        {
            var item = new PersistentHistoryItem();
            item.FromBytes(ba);
            return item;
        }
    }
}
