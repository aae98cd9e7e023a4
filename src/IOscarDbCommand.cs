namespace System.Data.OscarClient
{
	/// <summary>
	/// What a data reader needs of the command that opened it.
	/// </summary>
	internal interface IOscarDbCommand
	{
		OscarConnector InnerConnector { get; }

		string CommandText { get; }

		bool IsCursor { get; }

		string PlanName { set; }

		bool DbCommandDisposed { get; }

		bool DbReaderNotDisposed { set; }

		OscarBenchmarkWatch BenchmarkWatch { get; }

		void DisposeQueryPlan();
	}
}
