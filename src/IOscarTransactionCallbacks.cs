namespace System.Data.OscarClient
{
	/// <summary>
	/// The server side of a transaction that a resource manager drives once it has been promoted:
	/// the two-phase steps, under one transaction name.
	/// </summary>
	internal interface IOscarTransactionCallbacks : IDisposable
	{
		/// <summary>
		/// The name the transaction is prepared under; the same for every call on one instance.
		/// </summary>
		string GetName();

		void PrepareTransaction();

		void CommitTransaction();

		void RollbackTransaction();
	}
}
