/*
 * Carries one connection test's outcome: its test type, whether it completed, the list of
 * individual results, and a flag for a test that was not found.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Web.API.DTO.Response
{
	public class ConnectionTestResultResponse
	{
		public TestConnnectionType TestConnectionType { get; set; }
		public bool Completed { get; set; }

		public List<TestResultDto> Results { get; set; } = new();

		public bool TestNotFound { get; set; }
	}
}
