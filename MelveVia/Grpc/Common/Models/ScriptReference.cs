/*
 * Pairs a script's text with its ScriptType.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    public class ScriptReference
    {
        public ScriptType Type { get; set; }

        public string Script { get; set; }
    }
}
