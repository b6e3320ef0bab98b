/// <summary>
/// Declares contracts only, with no logic: cursors that advance with MoveNext and return items with
/// ReadCurrent, a generic cursor that adds a typed ReadCurrent and Release, sources that hand out
/// cursors, a block-encryption contract, a start/end pair, and two folder classification enums.
/// </summary>
internal interface bh { int GetCount(); byte[] GetData(); long GetSize(); }
internal interface bz { int GetBlockSize(); int GetOutputSize(); int EncryptBlock(byte[] p0, int p1, int p2, byte[] p3, int p4, System.Security.Cryptography.RandomNumberGenerator p5); }
internal struct ci { public int Start; public int End; }
internal interface ISequenceSource { IPlainCursor CreateCursor(); }
internal enum CalendarKind { PersonalMail = 0, InboxMail = 1, CalendarMain = 2, Calendar = 3, Contacts = 4, SentItems = 5, DeletedItems = 6, Root = 7, Unknown = 8, Tasks = 9 }
/// <summary>
/// The new modifier hides IPlainCursor.ReadCurrent, so calls through ICursor&lt;T0&gt; return T0,
/// while calls through IPlainCursor still return object.
/// </summary>
internal interface ICursor<T0> : IPlainCursor, IReleasable { [System.Runtime.CompilerServices.SpecialName] new T0 ReadCurrent(); }
internal interface ISequence<T0> : ISequenceSource { ICursor<T0> GetEnumerator(); }
internal interface IReleasable { void Release(); }
internal interface IPlainCursor { bool MoveNext(); object ReadCurrent(); void Reset(); }
internal enum FolderScope { Private = 0, Shared = 1, Other = 2, Unknown = 3 }
