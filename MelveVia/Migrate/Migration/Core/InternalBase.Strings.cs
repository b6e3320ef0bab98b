namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Hidden-string stand-in: the string constants that InternalBase and its subclasses read
    /// under obfuscated names (cache ids, the main calendar's id, separators, logger names). Their
    /// class is not in the repository; each constant here holds its own name and decodes nothing.
    /// </summary>
    public partial class InternalBase
    {
        protected const string T8dd592349cc70fae2cfb = nameof(T8dd592349cc70fae2cfb);
        protected const string T8dd592349cc7358aeefa = nameof(T8dd592349cc7358aeefa);
        protected const string T8dd592349cc7380e1dff = nameof(T8dd592349cc7380e1dff);
        protected const string T8dd592349cc7389176f0 = nameof(T8dd592349cc7389176f0);
        protected const string T8dd592349cc73bb07196 = nameof(T8dd592349cc73bb07196);
        protected const string T8dd592349cc73dbc621c = nameof(T8dd592349cc73dbc621c);
        protected const string T8dd592349cc73e6e39aa = nameof(T8dd592349cc73e6e39aa);
        protected const string T8dd592349cc7427bd014 = nameof(T8dd592349cc7427bd014);
    }
}
