using System.Collections.Generic;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// One group of the status page's list: the errors or the warnings.
	/// </summary>
	public class TargetIssuesCollection : List<Issue>
	{
		public TargetIssuesCollection(IssueType type, Issue[] issues)
			: base(issues)
		{
			Type = type;
		}

		public IssueType Type { get; private set; }

		public string Title
		{
			get { return string.Format("{0} ({1})", Type, Count); }
		}

		public override string ToString()
		{
			return Title;
		}
	}
}
