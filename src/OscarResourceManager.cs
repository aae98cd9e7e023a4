/*
 * Ties an Oscar connection into System.Transactions distributed transactions. Promote creates a
 * committable transaction, stores it under the name the callbacks report, enlists a durable
 * participant on it and returns a propagation token; Enlist rebuilds a transaction from such a
 * token and enlists a participant on it. The nested participant forwards each two-phase
 * notification to the callbacks, and CommitWork or RollbackWork later finish a stored transaction
 * by its name.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using Transaction = System.Transactions.Transaction;

namespace System.Data.OscarClient
{
	internal class OscarResourceManager : MarshalByRefObject, IOscarResourceManager
	{
		class DurableResourceManager : IEnlistmentNotification
		{
			private CommittableTransaction _tx;
			private OscarResourceManager _rm;
			private readonly IOscarTransactionCallbacks _callbacks;
			private String _txName;
			/// <summary>
			/// One fixed resource manager identifier is given to every durable enlistment made
			/// here.
			/// </summary>
			private static readonly Guid rmGuid = new Guid("9e1b6d2d-8cdb-40ce-ac37-edfe5f880716");

			public DurableResourceManager(OscarResourceManager rm, IOscarTransactionCallbacks callbacks) : this(rm, callbacks, null)
			{
			}

			public DurableResourceManager(OscarResourceManager rm, IOscarTransactionCallbacks callbacks, CommittableTransaction tx)
			{
				_rm = rm;
				_tx = tx;
				_callbacks = callbacks;
			}

			public string TxName
			{
				get
				{
					// The name is fetched from the callbacks once and cached, so later reads skip
					// the call.
					if (_txName == null) _txName = _callbacks.GetName();
					return _txName;
				}
			}

			#region IEnlistmentNotification members

			public void Commit(Enlistment enlistment)
			{
				// The backend commit runs before Done reports completion to the transaction
				// manager, and the callbacks are disposed only afterwards.
				_callbacks.CommitTransaction();
				enlistment.Done();
				_callbacks.Dispose();
			}

			public void InDoubt(Enlistment enlistment)
			{
				// An in-doubt outcome is acknowledged without calling the callbacks.
				enlistment.Done();
			}

			public void Prepare(PreparingEnlistment preparingEnlistment)
			{
				_callbacks.PrepareTransaction();
				// The prepared vote is sent only after PrepareTransaction returns, so it follows a
				// completed backend prepare.
				preparingEnlistment.Prepared();
			}

			public void Rollback(Enlistment enlistment)
			{
				_callbacks.RollbackTransaction();
				enlistment.Done();
				_callbacks.Dispose();
			}

			#endregion

			public Transaction Enlist(Byte[] token)
			{
				return Enlist(TransactionInterop.GetTransactionFromTransmitterPropagationToken(token));
			}
			public Transaction Enlist(Transaction tx)
			{
				tx.EnlistDurable(rmGuid, this, EnlistmentOptions.None);
				return tx;
			}
		}

		private readonly Dictionary<String, CommittableTransaction> _transactions = new Dictionary<String, CommittableTransaction>();

		#region IOscarResourceManager Members

		public Byte[] Promote(IOscarTransactionCallbacks callbacks)
		{
			var tx = new CommittableTransaction();
			var drm = new DurableResourceManager(this, callbacks, tx);
			var token = TransactionInterop.GetTransmitterPropagationToken(tx);
			// A name already stored makes Add throw, and the participant below is then never
			// enlisted.
			_transactions.Add(drm.TxName, tx);
			drm.Enlist(tx);
			return token;
		}

		public void Enlist(IOscarTransactionCallbacks callbacks, Byte[] txToken)
		{
			var drm = new DurableResourceManager(this, callbacks);
			drm.Enlist(txToken);
		}

		#region Backend Commit/Rollback

		public void CommitWork(String txName)
		{
			CommittableTransaction tx;
			// A name not stored is ignored.
			if (_transactions.TryGetValue(txName, out tx))
			{
				// Committing drives the Prepare and Commit notifications of the participant
				// enlisted by Promote; the entry is removed only after Commit returns.
				tx.Commit();
				_transactions.Remove(txName);
			}
		}

		public void RollbackWork(String txName)
		{
			CommittableTransaction tx;
			if (_transactions.TryGetValue(txName, out tx))
			{
				// Unlike CommitWork, the entry is removed before the rollback runs.
				_transactions.Remove(txName);
				tx.Rollback();
			}
		}

		#endregion

		#endregion
	}
}
