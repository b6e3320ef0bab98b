/*
 * Batch run states, numbered implicitly from 0 for NOT_STARTED to 4 for FAILED.
 */
namespace MelveVia.Web.API.DTO.Enums
{
    public enum BatchState
    {
        NOT_STARTED, RUNNING, COMPLETED, STOPPED, FAILED
    }
}
