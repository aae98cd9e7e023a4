namespace System.Data.OscarClient
{
	/// <summary>
	/// Joins promoted transactions to System.Transactions and settles them by transaction name.
	/// </summary>
	internal interface IOscarResourceManager
	{
		/// <summary>
		/// Enlists the callbacks durably in the transaction the propagation token names.
		/// </summary>
		void Enlist(IOscarTransactionCallbacks callbacks, byte[] txToken);

		/// <summary>
		/// Starts a transaction the callbacks take part in and returns its propagation token.
		/// </summary>
		byte[] Promote(IOscarTransactionCallbacks callbacks);

		void CommitWork(string txName);

		void RollbackWork(string txName);
	}
}
