namespace ObbeNo.Localization;

/// <summary>
/// Keys of the validation messages. The resources that hold their texts are not in the
/// repository: each member gives its own name.
/// </summary>
public static class Validation
{
    public static string InvalidPassword => nameof(InvalidPassword);

    public static string MandatoryField => nameof(MandatoryField);

    public static string RequiredEmailAddress => nameof(RequiredEmailAddress);

    public static string RequiredPassword => nameof(RequiredPassword);

    public static string IdRequired => nameof(IdRequired);

    public static string ProjectRequired => nameof(ProjectRequired);

    public static string InvalidProject => nameof(InvalidProject);

    public static string InvalidValue => nameof(InvalidValue);
}
