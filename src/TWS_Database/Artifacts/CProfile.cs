/*
 * A user's call profile: its answer and outgoing numbers, its ordered rule guids, and whether it
 * is the default.
 */
namespace TWS_Database.Artifacts
{
	using System.Collections.Generic;

	public class CProfile : CArtifact
	{
		public string UserGuid { get; set; }
		public string Name { get; set; }
		public bool IsDefault { get; set; }
		public string AnswerNumber { get; set; }
		public string OutNumber { get; set; }
		public List<string> RulesGuids { get; set; }
	}
}
