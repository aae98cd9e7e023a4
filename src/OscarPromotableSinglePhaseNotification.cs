/*
 * Lets an OscarConnection take part in a System.Transactions transaction. It first asks for a
 * promotable single-phase enlistment, in which the transaction manager calls Initialize to open a
 * local OscarTransaction and later SinglePhaseCommit or Rollback to end it. When that enlistment
 * is refused, or the transaction is promoted, the work moves to an OscarTransactionCallbacks
 * object and, if present, a resource manager. Commit and rollback pick their path from whichever
 * of _OscarTx and _callbacks is set.
 */
using System;
using System.Transactions;
using System.Data;
using System.Data.Common;

namespace System.Data.OscarClient
{
	internal class OscarPromotableSinglePhaseNotification : IPromotableSinglePhaseNotification
	{
		#region fields

		/// <summary>
		/// Captured in Enlist so Initialize can open the local transaction at the matching level.
		/// </summary>
		private System.Transactions.IsolationLevel	_isolationLevel;
		private OscarTransaction _OscarTx;
		private OscarTransactionCallbacks _callbacks;
		private IOscarResourceManager _rm;
		private bool _inTransaction;

		#endregion

		#region Constructors and Destructors

		public OscarPromotableSinglePhaseNotification(OscarConnection connection)
		{
			InnerConnection = connection;
		}

		#endregion

		#region IPromotableSinglePhaseNotification

		public void Enlist(Transaction tx)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Enlist"); 
			if (tx != null)
			{
				_isolationLevel = tx.IsolationLevel;

				// EnlistPromotableSinglePhase returns false when the transaction cannot take this
				// promotable enlistment. The connection then opens a local transaction, passes the
				// callbacks to the resource manager if there is one, and cancels and disposes the
				// local transaction right away.
				if (! tx.EnlistPromotableSinglePhase(this))
				{
					_OscarTx = InnerConnection.BeginTransaction(ConvertIsolationLevel(_isolationLevel));
					_inTransaction = true;
					_rm = CreateResourceManager();

					_callbacks = new OscarTransactionCallbacks(InnerConnection);

					if (_rm != null)
					{
						_rm.Enlist(_callbacks, TransactionInterop.GetTransmitterPropagationToken(tx));
					}

					_OscarTx.Cancel();
					_OscarTx.Dispose();
					_OscarTx = null;
				}
			}
		}

		public void Prepare()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Prepare");
			// Acts only after the fallback in Enlist or after Initialize. It prepares through the
			// callbacks and discards any local transaction still open.
			if (_inTransaction)
			{
				if (_callbacks == null)
				{
					_callbacks = new OscarTransactionCallbacks(InnerConnection);
				}
				_callbacks.PrepareTransaction();
				if (_OscarTx != null)
				{
					_OscarTx.Cancel();
					_OscarTx.Dispose();
					_OscarTx = null;
				}
			}
		}

		public void Initialize()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Initialize"); 
			_OscarTx = InnerConnection.BeginTransaction(ConvertIsolationLevel(_isolationLevel));
			_inTransaction = true;
		}

		public void Rollback(SinglePhaseEnlistment singlePhaseEnlistment)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Rollback"); 
			// A local transaction from Initialize is rolled back directly. Otherwise the rollback
			// goes through the resource manager by the callbacks' name, or through the callbacks
			// alone.
			if (_OscarTx != null)
			{
				_OscarTx.Rollback();
				_OscarTx.Dispose();
				_OscarTx = null;
				singlePhaseEnlistment.Aborted();
			}
			else if (_callbacks != null)
			{
				if (_rm != null)
				{
					_rm.RollbackWork(_callbacks.GetName());
					singlePhaseEnlistment.Aborted();
				}
				else
				{
					_callbacks.RollbackTransaction();
					singlePhaseEnlistment.Aborted();
				}
				_callbacks = null;
			}

			_inTransaction = false;
		}

		public void SinglePhaseCommit(SinglePhaseEnlistment singlePhaseEnlistment)
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "SinglePhaseCommit"); 
			if (_OscarTx != null)
			{
				_OscarTx.Commit();
				_OscarTx.Dispose();
				_OscarTx = null;
				singlePhaseEnlistment.Committed();
			}
			else if (_callbacks != null)
			{
				if (_rm != null)
				{
					_rm.CommitWork(_callbacks.GetName());
					singlePhaseEnlistment.Committed();
				}
				else
				{
					_callbacks.CommitTransaction();
					singlePhaseEnlistment.Committed();
				}
				_callbacks = null;
			}

			_inTransaction = false;
		}

		#endregion

		#region ITransactionPromoter

		/// <summary>
		/// Returns the resource manager's promotion token, or null when there is no resource
		/// manager, and drops any local transaction.
		/// </summary>
		public byte[] Promote()
		{
			OscarEventLog.LogMethodEnter(LogLevel.Debug,CLASSNAME, "Promote"); 
			_rm = CreateResourceManager();

			if (_callbacks == null)
			{
				_callbacks = new OscarTransactionCallbacks(InnerConnection);
			}

			byte[] token = null;
			if (_rm != null)
			{
				token = _rm.Promote(_callbacks);
			}

			if (_OscarTx != null)
			{
				_OscarTx.Cancel();
				_OscarTx.Dispose();
				_OscarTx = null;
			}

			return token;
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Returns the static _resourceManager, which starts null and is not assigned anywhere in
		/// this class.
		/// </summary>
		private static IOscarResourceManager CreateResourceManager()
		{
			return _resourceManager;
		}

		/// <summary>
		/// Maps each System.Transactions level to the System.Data level of the same name.
		/// Unspecified and any other value give Unspecified.
		/// </summary>
		private static IsolationLevel ConvertIsolationLevel(System.Transactions.IsolationLevel level)
		{
			switch (level)
			{
				case System.Transactions.IsolationLevel.Chaos:
					return IsolationLevel.Chaos;
				case System.Transactions.IsolationLevel.ReadCommitted:
					return IsolationLevel.ReadCommitted;
				case System.Transactions.IsolationLevel.ReadUncommitted:
					return IsolationLevel.ReadUncommitted;
				case System.Transactions.IsolationLevel.RepeatableRead:
					return IsolationLevel.RepeatableRead;
				case System.Transactions.IsolationLevel.Serializable:
					return IsolationLevel.Serializable;
				case System.Transactions.IsolationLevel.Snapshot:
					return IsolationLevel.Snapshot;
			}
			return IsolationLevel.Unspecified;
		}

		#endregion

		#region private properties

		private OscarConnection InnerConnection
		{
			get;
		}

		#endregion

		static readonly String CLASSNAME = "OscarPromotableSinglePhaseNotification";

		private static IOscarResourceManager _resourceManager = null;
	}
}
