/*
 * Keeps a per-async-flow stack of nested transaction scopes, so Current returns the innermost
 * scope created in that flow. Each new scope takes the stack top as its parent, registers in the
 * parent's child list and is pushed onto a fresh copy of the stack. A root or RequireNew scope
 * begins and owns one DbTransaction per connection, while a Require child forwards enlistment to
 * its parent. Complete commits owned transactions only if every direct child has completed;
 * Dispose, which must target Current, pops the scope and rolls back whatever stays uncommitted.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;

namespace One.Core.Data
{
    public class TransactionScope : IDisposable
    {
        private static AsyncLocal<Stack<TransactionScope>> activeScopes = new AsyncLocal<Stack<TransactionScope>>();
        /// <summary>
        /// Null for the first scope in a flow, or when the flow's stack is empty; such a scope owns
        /// its transactions.
        /// </summary>
        private TransactionScope parentScope;
        private bool completed;
        private TransactionScopeOption option;
        private List<TransactionScope> childScopes = null;
        private TransactionScope ParentScope
        {
            get
            {
                return parentScope;
            }

            // Also adds this scope to the parent's lazily created child list, which Complete later
            // checks.
            set
            {
                parentScope = value;
                if (parentScope.childScopes == null)
                    parentScope.childScopes = new List<TransactionScope>();
                parentScope.childScopes.Add(this);
            }
        }

        public bool IsDisposed { get; protected set; }

        public TransactionScope() : this(TransactionScopeOption.Require)
        {
        }

        public TransactionScope(TransactionScopeOption option)
        {
            this.option = option;
            // Suppress is rejected before the stack is touched, so a failed construction leaves no
            // scope pushed.
            if (option == TransactionScopeOption.Suppress)
                throw new NotSupportedException("Optione TransactionScopeOption.Suppress non supportata");

            if (activeScopes.Value == null)
            {
                activeScopes.Value = new Stack<TransactionScope>();
            }
            else
            {
                // The parent is read before copying; building the copy through two Stack
                // constructors reverses the order twice, so the top stays on top.
                if (activeScopes.Value.Count > 0)
                    ParentScope = activeScopes.Value.Peek();
                // Each flow pushes onto its own copy, so parallel flows never share one stack.
                activeScopes.Value = new Stack<TransactionScope>(new Stack<TransactionScope>(activeScopes.Value));
            }

            activeScopes.Value.Push(this);
        }

        /// <summary>
        /// Dispose(false) skips all work, so finalization neither pops the stack nor rolls anything
        /// back.
        /// </summary>
        ~TransactionScope()
        {
            Dispose(false);
        }

        public static TransactionScope Current
        {
            get
            {
                if (activeScopes.Value == null || activeScopes.Value.Count == 0)
                    return null;
                return activeScopes.Value.Peek();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed && disposing)
            {
                // Scopes must be disposed in reverse creation order; disposing an outer scope
                // while an inner one is still current throws.
                if (this != Current)
                    throw new Exception("Si sta cercando di eseguire il dispose di uno scope che non è lo scope corrente");

                activeScopes.Value.Pop();

                if (disposing)
                {
                    IsDisposed = true;
                    //  Fa il rollback solo delle transazioni che
                    // non hanno già eseguito il commit
                    foreach (DbTransaction transaction in transactions.Values)
                    {
                        // A Require child never holds transactions, so shared ones are rolled back
                        // only when their owning scope is disposed.
                        transaction.Rollback();
                    }
                }
            }
        }

        public void Complete()
        {
            // Starts true and is ANDed with each direct child's flag; with children [completed,
            // not completed] it ends false and nothing is committed.
            completed = true;

            if (childScopes != null)
            {
                foreach (var childScope in childScopes)
                {
                    completed &= childScope.completed;
                    if (!completed)
                        break;
                }
            }

            if (completed)
            {
                try
                {
                    //   Esegue il commit di tutte le transazioni attive
                    foreach (var pair in new List<KeyValuePair<DbConnection, DbTransaction>>(transactions))
                    {
                        pair.Value.Commit();
                        transactions.Remove(pair.Key);
                    }
                    transactions.Clear();
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// One transaction per connection, filled only in scopes that own transactions.
        /// </summary>
        private Dictionary<DbConnection, DbTransaction> transactions = new Dictionary<DbConnection, DbTransaction>();

        public void EnlistDbConnection(DbConnection connection)
        {
            // For root A, Require child B and RequireNew grandchild C, C begins its own
            // transaction while B forwards to A; enlisting a connection twice is ignored.
            if (option == TransactionScopeOption.RequireNew || parentScope == null)
            {
                if (!transactions.ContainsKey(connection))
                    transactions.Add(connection, connection.BeginTransaction());
            }
            else if (option == TransactionScopeOption.Require)
            {
                ParentScope.EnlistDbConnection(connection);
            }
            else
                throw new NotSupportedException("Opzione TransactionScopeOption.Suppress non supportata");
        }

        /// <summary>
        /// Walks the same chain as EnlistDbConnection and returns null when the owning scope has
        /// not enlisted the connection.
        /// </summary>
        public DbTransaction GetActiveTransaction(DbConnection connection)
        {
            DbTransaction transaction;

            if (option == TransactionScopeOption.RequireNew || parentScope == null)
                transactions.TryGetValue(connection, out transaction);
            else if (option == TransactionScopeOption.Require)
                transaction = ParentScope.GetActiveTransaction(connection);
            else
                throw new NotSupportedException("Opzione TransactionScopeOption.Suppress non supportata");

            return transaction;
        }
    }
}
