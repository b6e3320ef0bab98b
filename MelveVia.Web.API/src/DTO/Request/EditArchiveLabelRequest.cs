/*
 * Archive request extended with a label value to edit.
 */
namespace MelveVia.Web.API.DTO.Request;

public class EditArchiveLabelRequest : ArchiveRequest
{
    public string LabelValue { get; set; } = default!;
}
