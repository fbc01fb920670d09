namespace UXDivers.Gorilla
{
	/// <summary>
	/// What the issue details page shows of one issue.
	/// </summary>
	public class IssueDetailsPageViewModel
	{
		public IssueDetailsPageViewModel(Issue issue)
		{
			Issue = issue;
		}

		public Issue Issue { get; private set; }

		public string File
		{
			get { return Issue.position == null ? null : Issue.position.file; }
		}
	}
}
