/*
 * Generic repositories that map entities to table rows through a shared QueryBuilder. Each
 * operation asks the builder for a command with empty parameters, fills them by field name through
 * reflection from the entity or from its composite key object, and runs the command on the
 * storage. Any failure is wrapped in an entity-specific exception. The storage must be set,
 * through the constructor or the Storage property, before any operation runs. The entity's
 * completion callbacks fire only when no TransactionScope is current.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;

namespace One.Core.Data
{
    /// <summary>
    /// Classe base per tutti i repository, tipizzata per la tipologia di Entity gestita
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public abstract class Repository<TEntity> : Repository, IQueryableRepository<TEntity>
        where TEntity : Entity
    {
        //variabile statica, per non istanziare in continuazione
        protected static QueryBuilder queryBuilder;
        /// <summary>
        /// Lazy defers the call to the virtual GetEntityType until first use, so a subclass
        /// override runs after construction rather than from inside the base constructor.
        /// </summary>
        protected Lazy<EntityMetadata> entityMetadata;

        static Repository()
        {
            // A static field in a generic class exists once per closed type, so every repository
            // of one TEntity shares this instance.
            queryBuilder = new QueryBuilder();
        }

#region Constructors
        /// <summary>
        /// Leaves storage null and codAz zero; both must be set through the Storage and CodAz
        /// properties before use.
        /// </summary>
        public Repository()
        {
            entityMetadata = new Lazy<EntityMetadata>(
                () => queryBuilder.GetEntityMetadata(GetEntityType())
                );
        }

        public Repository(ILocalStorage storage, short codAz) : base(storage, codAz)
        {
            entityMetadata = new Lazy<EntityMetadata>(
                () => queryBuilder.GetEntityMetadata(GetEntityType())
                );
        }
#endregion

        protected virtual Type GetEntityType()
        {
            return typeof(TEntity);
        }

        protected virtual TEntity CreateEntityInstance()
        {
            // The true argument lets Activator use a non-public parameterless constructor.
            // GetEntityType decides the runtime type, so an override may return a subtype.
            return (TEntity)Activator.CreateInstance(this.GetEntityType(), true);
        }

        public IEnumerable<TEntity> Query(Filter filter)
        {
            var entities = new List<TEntity>();
            try
            {
                // With a company key the text becomes the Company select, then " AND ", then the
                // condition; without one, the plain select gets " WHERE " and the condition. An
                // empty condition leaves the select untouched. Every failure, including one raised
                // by BuildWhere, surfaces as ReadEntityException.
                string whereClause = queryBuilder.BuildWhere(storage, this.GetEntityType(), filter);

                System.Data.Common.DbCommand command;

                if (entityMetadata.Value.HasCompanyKeyProperty)
                {
                    command = queryBuilder.GetSelectCommand(storage, this.GetEntityType(), WhereClauseTypes.Company);
                    // The lookup uses the company property's Name while QueryBuilder names
                    // parameters by field name, so this relies on the two being equal.
                    command.Parameters[entityMetadata.Value.CompanyKeyProperty.Name].Value = codAz;

                    if (!string.IsNullOrEmpty(whereClause))
                        command.CommandText += " AND ";
                }
                else
                {
                    command = queryBuilder.GetSelectCommand(storage, this.GetEntityType(), WhereClauseTypes.None);
                    if (!string.IsNullOrEmpty(whereClause))
                        command.CommandText += " WHERE ";
                }

                if(!string.IsNullOrEmpty(whereClause))
                    command.CommandText += whereClause;

                storage.ExecuteReader(command,
                    reader =>
                    {
                        var entity = this.CreateEntityInstance();
                        queryBuilder.GetEntityMetadata(GetEntityType()).LoadEntity(storage, entity, reader, null);
                        entities.Add(entity);
                    }
                );
                return entities;
            }
            catch (Exception ex)
            {
                throw new ReadEntityException(GetEntityType(), ex);
            }
        }

        public QueryableEntity<TEntity> Query()
        {
            // Only builds the queryable object over the same storage and shared builder; nothing
            // runs here.
            return new QueryableEntity<TEntity>(storage, queryBuilder);
        }

        /// <summary>
        /// Verifica se la tabella associata a TEntity esiste nello storage
        /// </summary>
        /// <returns></returns>
        public bool ExistsTable()
        {
            // Only the table name comes from metadata; the existence check itself is left to the
            // storage.
            var meta = EntityMetadata.GetMetadata(GetEntityType());
            return storage.ExistsTable(meta.TableName);
        }
    }

    /// <summary>
    /// Classe base non tipizzata
    /// </summary>
    public abstract class Repository
    {
        /// <summary>
        /// Query and GetAll bind this as the company key value when the entity has a company key.
        /// </summary>
        protected internal short codAz;
        protected internal ILocalStorage storage;

#region Constructors
        public Repository()
        {
        }

        public Repository(ILocalStorage storage, short codAz)
        {
            this.storage = storage;
            this.codAz = codAz;
        }
#endregion

        public ILocalStorage Storage
        {
            get
            {
                return storage;
            }
            set
            {
                storage = value;
            }
        }

        public short CodAz
        {
            get
            {
                return codAz;
            }
            set
            {
                codAz = value;
            }
        }
    }

    public abstract class Repository<TEntity, TKey> : Repository<TEntity>, IRepository<TEntity, TKey>
        where TEntity : Entity
    {
        #region Constructors
        public Repository()
        {
        }

        public Repository(ILocalStorage storage, short codAz)
            : base(storage, codAz)
        {
        }
        #endregion

        /// <summary>
        /// Entities without key fields throw NotSupportedException, and a simple key against
        /// several key fields throws as well. A null simple key is sent as DBNull. With a composite
        /// key each field is read from key through its PropertyInfo, so key must be an instance of
        /// the type that declares those properties.
        /// </summary>
        protected virtual DbCommand GetCommandSelectFirst(TKey key)
        {
            var command = queryBuilder.GetSelectCommand(storage, this.GetEntityType());

            if (entityMetadata.Value.PrimaryKeyFields.Count == 0)
                throw new NotSupportedException(
                    $"Errore nella definizione del repository o dell'entity {GetEntityType().Name}.\nLe entity senza chiave primaria non sono supportate");


            if (entityMetadata.Value.CompositeKeyProperty == null)
            {
                if (entityMetadata.Value.PrimaryKeyFields.Count > 1)
                    throw new Exception(
                        $"Errore nella definizione del repository o dell'entity {GetEntityType().Name}.\nL'entity prevede una chiave composita, ma il parametro di read è un tipo dati semplice");

                var value = key as object;
                command.Parameters[entityMetadata.Value.PrimaryKeyFields[0].FieldName].Value = value ?? DBNull.Value;
            }
            else
            {
                foreach (var prop in entityMetadata.Value.PrimaryKeyFields)
                {
                    command.Parameters[prop.FieldName].Value = prop.PropertyInfo.GetValue(key) ?? DBNull.Value;
                }
            }

            return command;
        }

        protected virtual DbCommand GetCommandSelectAll(short codAz = 0)
        {
            DbCommand command;
            // Only entities with a company key are filtered, keeping rows whose company key equals
            // codAz, which defaults to zero.
            if (entityMetadata.Value.HasCompanyKeyProperty)
            {
                command = queryBuilder.GetSelectCommand(storage, this.GetEntityType(), WhereClauseTypes.Company);
                command.Parameters[entityMetadata.Value.CompanyKeyProperty.Name].Value = codAz;
            }
            else
            {
                command = queryBuilder.GetSelectCommand(storage, this.GetEntityType(), WhereClauseTypes.None);
            }
            return command;
        }

        public virtual IEnumerable<TEntity> GetAll()
        {
            try
            {
                // GetAll(command) puts every row into a list before it returns, so disposing the
                // command here does not cut off the results.
                using (var command = this.GetCommandSelectAll(this.codAz))
                {
                    return this.GetAll(command);
                }
            }
            catch (Exception ex)
            {
                throw new ReadEntityException(GetEntityType(), ex);
            }
        }

        protected virtual IEnumerable<TEntity> GetAll(DbCommand selectCommand, Action<IDataReader, TEntity> afterLoad = null)
        {
            var entities = new List<TEntity>();
            try
            {
                EntityMetadata meta = queryBuilder.GetEntityMetadata(GetEntityType());

                LoadEntityContext entityLoadContext = null;
                LoadEntityContext originalEntityLoadContext = null;

                // The second callback creates the LoadEntityContext that the row callback reads,
                // so it has to run before the first row. Each row gives a new entity that is bound
                // to the storage, loaded between BeginInit and EndInit, has its original-values
                // copy filled from the same row, and is then passed to afterLoad.
                this.storage.ExecuteReader(
                selectCommand,
                    reader =>
                    {
                        var entity = this.CreateEntityInstance();
                        entity.BindTo(this.storage);
                        this.BeginInit(entity);
                        try
                        {
                            this.LoadProperties(entity, entityLoadContext);

                            var entityWithOriginalValues = entity as IOriginalValues<TEntity>;
                            if (entityWithOriginalValues != null)
                            {
                                // Built once, on the first row, and reused. If OriginalValue is of
                                // the entity type or a subtype it shares the entity's context;
                                // otherwise a new context for its own type reads the same reader.
                                if (originalEntityLoadContext == null)
                                {
                                    if (this.GetEntityType().IsAssignableFrom(entityWithOriginalValues.OriginalValue.GetType()))
                                    {
                                        originalEntityLoadContext = entityLoadContext;
                                    }
                                    else
                                    {
                                        originalEntityLoadContext = new LoadEntityContext(entityWithOriginalValues.OriginalValue.GetType(), reader);
                                    }
                                }
                                this.BeginInit(entityWithOriginalValues.OriginalValue);
                                try
                                {
                                    this.LoadProperties(entityWithOriginalValues.OriginalValue, originalEntityLoadContext);
                                }
                                finally
                                {
                                    this.EndInit(entityWithOriginalValues.OriginalValue);
                                }
                            }

                            // afterLoad runs while the entity is still in initialization, before
                            // EndInit.
                            afterLoad?.Invoke(reader, entity);
                        }
                        finally
                        {
                            this.EndInit(entity);
                        }
                        // A loading error still runs EndInit, but the row is not added and the
                        // exception ends the whole read.
                        entities.Add(entity);
                    },
                        reader => entityLoadContext = new LoadEntityContext(this.GetEntityType(), reader));

                return entities;
            }
            catch (Exception ex)
            {
                throw new ReadEntityException(GetEntityType(), ex);
            }
        }

        /// <summary>
        /// Effettua la insert e verifica che sia andata a buon fine o solleva l'eccezione
        /// </summary>
        /// <param name="entity"></param>
        public virtual void Create(TEntity entity)
        {
            // Key values come from the composite key object when there is one, otherwise from the
            // entity itself; other fields always come from the entity, and null is sent as DBNull.
            // Any affected-row count other than exactly one ends in CreateEntityException.
            try
            {
                DbCommand command = this.GetInsertCommand(entity);

                object source;
                if (this.entityMetadata.Value.CompositeKeyProperty == null)
                {
                    source = entity;
                }
                else
                {
                    source = this.entityMetadata.Value.CompositeKeyProperty.GetValue(entity);
                }
                foreach (var prop in this.entityMetadata.Value.PrimaryKeyFields)
                {
                    command.Parameters[string.Format("{0}", prop.FieldName)].Value = prop.PropertyInfo.GetValue(source);
                }

                foreach (var prop in this.entityMetadata.Value.Fields)
                {
                    DbParameter parameter = command.Parameters[string.Format("{0}", prop.FieldName)];
                    var entityValue = prop.PropertyInfo.GetValue(entity);
                    if (entityValue == null)
                    {
                        parameter.Value = DBNull.Value;
                    }
                    else
                    {
                        parameter.Value = entityValue;
                    }
                }

                if (command.ExecuteNonQuery() != 1)
                    throw new CreateEntityException(entity);

                // Inside an active TransactionScope, SaveCompleted is not called here.
                if (TransactionScope.Current == null)
                    entity.SaveCompleted(this.storage);
            }
            catch (Exception ex)
            {
                throw new CreateEntityException(entity, ex);
            }
        }

        /// <summary>
        /// Effettua una read e verifica che sia andata a buon fine o solleva l'eccezione
        /// </summary>
        public virtual TEntity Read(TKey key)
        {
            // The entity comes from the constructor that takes the key and stays in initialization
            // for the whole read; EndInit runs in finally even after a failure. If no row comes
            // back the constructed entity is returned as it is, and with several rows each one is
            // loaded over the previous.
            var entity = this.CreateEntityInstance(key);

            EntityMetadata meta = queryBuilder.GetEntityMetadata(GetEntityType());

            this.BeginInit(entity);
            entity.BindTo(this.storage);

            try
            {
                LoadEntityContext entityLoadContext = null;
                LoadEntityContext originalEntityLoadContext = null;
                this.storage.ExecuteReader(
                    this.GetCommandSelectFirst(key),
                    reader =>
                    {
                        this.LoadProperties(entity, entityLoadContext);

                        var tmp = entity as IOriginalValues<Entity>;
                        if (tmp != null)
                        {
                            this.BeginInit(tmp.OriginalValue);
                            try
                            {
                                if (originalEntityLoadContext == null)
                                {
                                    if (this.GetEntityType().IsAssignableFrom(tmp.OriginalValue.GetType()))
                                    {
                                        originalEntityLoadContext = entityLoadContext;
                                    }
                                    else
                                    {
                                        originalEntityLoadContext = new LoadEntityContext(tmp.OriginalValue.GetType(), reader);
                                    }
                                }

                                // Calls the metadata directly, so an override of LoadProperties
                                // does not apply to original values here, unlike in GetAll.
                                originalEntityLoadContext.Metadata.LoadProperties(tmp.OriginalValue, originalEntityLoadContext.Reader,
                                    originalEntityLoadContext.Ordinals);
                            }
                            finally
                            {
                                this.EndInit(tmp.OriginalValue);
                            }
                        }
                    },
                    reader => entityLoadContext = new LoadEntityContext(this.GetEntityType(), reader));
                return entity;
            }
            catch (Exception ex)
            {
                throw new ReadEntityException(entity, ex);
            }
            finally
            {
                EndInit(entity);
            }
        }

        /// <summary>
        /// Effettua la update e verifica che sia andata a buon fine o solleva l'eccezione
        /// </summary>
        /// <param name="entity"></param>
        public virtual int Update(TEntity entity)
        {
            try
            {
                DbCommand command = this.GetUpdateCommand(entity);

                object source;
                if (this.entityMetadata.Value.CompositeKeyProperty == null)
                {
                    source = entity;
                }
                else
                {
                    source = this.entityMetadata.Value.CompositeKeyProperty.GetValue(entity);
                }
                foreach (var prop in this.entityMetadata.Value.PrimaryKeyFields)
                {
                    // Both the new-value parameter and the Original_ parameter take the current
                    // key, so a key Id of 7 binds @Id and @Original_Id to 7. The WHERE clause
                    // finds the row by that key, and SET writes the same value back.
                    object value = prop.PropertyInfo.GetValue(source);
                    if (value == null)
                    {
                        value = DBNull.Value;
                    }
                    command.Parameters[string.Format("{0}", prop.FieldName)].Value = value;
                    command.Parameters[string.Format("Original_{0}", prop.FieldName)].Value = value;
                }

                foreach (var prop in this.entityMetadata.Value.Fields)
                {
                    object value = prop.PropertyInfo.GetValue(entity);
                    if (value == null)
                    {
                        value = DBNull.Value;
                    }
                    command.Parameters[string.Format("{0}", prop.FieldName)].Value = value;
                }

                // The affected-row count is returned as it comes; zero rows is not treated as an
                // error.
                var ret = this.storage.ExecuteNonQuery(command);

                if (TransactionScope.Current == null)
                    entity.SaveCompleted(this.storage);

                return ret;
            }
            catch (Exception ex)
            {
                throw new UpdateEntityException(entity, ex);
            }
        }

        /// <summary>
        /// Effettua la delete e verifica che sia andata a buon fine o solleva l'eccezione
        /// </summary>
        /// <param name="entity"></param>
        public virtual int Delete(TEntity entity)
        {
            try
            {
                // Key values come from the composite key object or from the entity, as in Create,
                // and the affected-row count is returned.
                DbCommand command = this.GetDeleteCommand(entity);

                object source;
                if (this.entityMetadata.Value.CompositeKeyProperty != null)
                {
                    source = this.entityMetadata.Value.CompositeKeyProperty.GetValue(entity);
                }
                else
                {
                    source = entity;
                }
                foreach (var prop in this.entityMetadata.Value.PrimaryKeyFields)
                {
                    command.Parameters[prop.FieldName].Value = prop.PropertyInfo.GetValue(source);
                }

                var ret = this.storage.ExecuteNonQuery(command);

                if (TransactionScope.Current == null)
                    entity.DeleteCompleted(this.storage);

                return ret;
            }
            catch (Exception ex)
            {
                throw new DeleteEntityException(entity, ex);
            }
        }

        /// <summary>
        /// Effettua il load delle proprietà della entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="context"></param>
        protected virtual void LoadProperties(TEntity entity, LoadEntityContext context)
        {
            // Override point for loading one row: the context holds the metadata, the reader and
            // the column ordinals used to fill the entity.
            context.Metadata.LoadProperties(entity, context.Reader, context.Ordinals);
        }

        /// <summary>
        /// Crea una istanza tipizzata della Entity gestita dal repository
        /// </summary>
        /// <returns></returns>
        protected virtual TEntity CreateEntityInstance(TKey key)
        {
            // Needs a public or non-public constructor that accepts the key as its single
            // argument; a null binder and culture leave the matching to the default binder.
            System.Globalization.CultureInfo culture = null;
            var bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

            var ret = (TEntity)Activator.CreateInstance(this.GetEntityType(),
                bindingFlags, null, new object[] { key }, culture);

            return ret;
        }

        protected virtual void BeginInit(TEntity entity)
        {
            this.BeginInit((Entity) entity);
        }

        private void BeginInit(Entity entity)
        {
            // Takes Entity so that Read can pass OriginalValue, typed as Entity, and skips
            // entities that don't implement ISupportInitialize.
            var si = entity as ISupportInitialize;
            si?.BeginInit();
        }

        protected virtual void EndInit(TEntity entity)
        {
            this.EndInit((Entity)entity);
        }

        private void EndInit(Entity entity)
        {
            var si = entity as ISupportInitialize;
            si?.EndInit();
        }

        /// <summary>
        /// Preleva un comando di insert adatto all'entity, configurato correttamente con i DBParameter
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected virtual DbCommand GetInsertCommand(TEntity entity)
        {
            // Override point: the base takes the command for the entity type from the shared
            // builder, and Create fills its parameters.
            return queryBuilder.GetInsertCommand(this.storage, this.GetEntityType());
        }

        /// <summary>
        /// Preleva un comando di update adatto all'entity, configurato correttamente con i DBParameter
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected virtual DbCommand GetUpdateCommand(TEntity entity)
        {
            return queryBuilder.GetUpdateCommand(this.storage, this.GetEntityType());
        }

        /// <summary>
        /// Ottiene i comandi necessari per effettuare la cancellazione
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected virtual DbCommand GetDeleteCommand(TEntity entity)
        {
            return queryBuilder.GetDeleteCommand(this.storage, this.GetEntityType());
        }
    }
}
