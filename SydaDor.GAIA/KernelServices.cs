using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Npgsql;
using SydaDor.GAIA.Kernel.Entity;

namespace SydaDor.GAIA.Kernel.Services
{
    /// <summary>
    /// Runs SQL against the database of connection string "GAIA". Each public property of values
    /// is the parameter of its name; a result column sets the property of its name.
    /// </summary>
    internal static class Database
    {
        internal static TResult Run<TResult>(string sql, object values, Func<NpgsqlCommand, TResult> run)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["GAIA"].ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                foreach (PropertyInfo property in values.GetType().GetProperties())
                {
                    object value = property.GetValue(values);
                    command.Parameters.AddWithValue(property.Name, value is Enum ? Convert.ToInt32(value) : value ?? DBNull.Value);
                }
                connection.Open();
                return run(command);
            }
        }

        internal static int Execute(string sql, object values)
        {
            return Run(sql, values, c => c.ExecuteNonQuery());
        }

        /// <summary>
        /// Inserts every property of the entity into the column of its name; with updateOnId, a
        /// row whose Id is already there gets every column updated instead.
        /// </summary>
        internal static int Insert(string table, object entity, bool updateOnId)
        {
            string[] columns = entity.GetType().GetProperties().Select(p => p.Name).ToArray();
            string sql = string.Format("insert into {0} ({1}) values (@{2})", table, string.Join(", ", columns), string.Join(", @", columns));
            if (updateOnId)
            {
                sql += " on conflict (Id) do update set " + string.Join(", ", columns.Select(c => c + " = excluded." + c));
            }
            return Execute(sql, entity);
        }

        internal static List<T> Query<T>(string sql, object values) where T : new()
        {
            return Run(sql, values, c =>
            {
                List<T> list = new List<T>();
                using (NpgsqlDataReader reader = c.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T item = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            PropertyInfo property = typeof(T).GetProperty(reader.GetName(i), BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                            if (property != null && !reader.IsDBNull(i))
                            {
                                object value = reader.GetValue(i);
                                property.SetValue(item, property.PropertyType.IsEnum ? Enum.ToObject(property.PropertyType, value) : value);
                            }
                        }
                        list.Add(item);
                    }
                }
                return list;
            });
        }
    }

    public static class SequenceService
    {
        /// <summary>
        /// The prefix and the next value of the counter kept for the code in table SysSequence.
        /// </summary>
        public static string Generate(string code, string prefix)
        {
            return prefix + Database.Run(
                "insert into SysSequence (Code, Value) values (@Code, 1) on conflict (Code) do update set Value = SysSequence.Value + 1 returning Value",
                new { Code = code },
                c => c.ExecuteScalar());
        }
    }

    public static class SystemCodeService
    {
        /// <summary>
        /// The items of one system code, from table SysCode.
        /// </summary>
        public static ICollection<SystemCodeEntity> Get(string app, string type, bool onlyEnabled)
        {
            return Database.Query<SystemCodeEntity>(
                "select ItemName, ItemValue from SysCode where App = @App and Type = @Type and (Enabled or not @OnlyEnabled) order by ItemName",
                new { App = app, Type = type, OnlyEnabled = onlyEnabled });
        }
    }
}

namespace SydaDor.GAIA.Kernel.Services.MDC.Interfaces
{
    using SydaDor.GAIA.Kernel.Entity.MDC;

    /// <summary>
    /// The messages and delivery reports kept in tables MsgSms and MsgSmsReport.
    /// </summary>
    public interface IMsgSmsService
    {
        /// <summary>
        /// Messages in Created, Queued or Paused, oldest first.
        /// </summary>
        ICollection<MsgSmsEntity> GetUnCompleteWork();

        /// <summary>
        /// Inserts the message, or updates it when its Id is already there.
        /// </summary>
        bool Save(MsgSmsEntity entity);

        /// <summary>
        /// Sets only the status, run times, last run and changed on/by.
        /// </summary>
        bool UpdateStatus(MsgSmsEntity entity);

        bool AddReport(MsgSmsReportEntity entity);

        /// <summary>
        /// Sets only the report flag, report time, callback result and changed on/by.
        /// </summary>
        bool UpdateReport(MsgSmsEntity entity);

        ICollection<MsgSmsEntity> GetSMSBySerialNos(ICollection<string> serialNos);
    }
}

namespace SydaDor.GAIA.Kernel.Services.MDC.Implementation
{
    using SydaDor.GAIA.Infrastructure;
    using SydaDor.GAIA.Kernel.Entity.MDC;
    using SydaDor.GAIA.Kernel.Services.MDC.Interfaces;

    public class MsgSmsService : IMsgSmsService
    {
        public ICollection<MsgSmsEntity> GetUnCompleteWork()
        {
            return Database.Query<MsgSmsEntity>(
                "select * from MsgSms where Status = any(@Statuses) order by CreatedOn, Id",
                new { Statuses = new[] { (int)SMSStatus.Created, (int)SMSStatus.Queued, (int)SMSStatus.Paused } });
        }

        public bool Save(MsgSmsEntity entity)
        {
            entity.CreatedOn = entity.CreatedOn ?? SystemTime.Now();
            return Database.Insert("MsgSms", entity, true) > 0;
        }

        public bool UpdateStatus(MsgSmsEntity entity)
        {
            return Database.Execute(
                "update MsgSms set Status = @Status, RunTimes = @RunTimes, LastRunOn = @LastRunOn, ChangedOn = @ChangedOn, ChangedBy = @ChangedBy where Id = @Id",
                entity) > 0;
        }

        public bool AddReport(MsgSmsReportEntity entity)
        {
            return Database.Insert("MsgSmsReport", entity, false) > 0;
        }

        public bool UpdateReport(MsgSmsEntity entity)
        {
            return Database.Execute(
                "update MsgSms set IsSyncReport = @IsSyncReport, SyncReportOn = @SyncReportOn, CallbackResult = @CallbackResult, ChangedOn = @ChangedOn, ChangedBy = @ChangedBy where Id = @Id",
                entity) > 0;
        }

        public ICollection<MsgSmsEntity> GetSMSBySerialNos(ICollection<string> serialNos)
        {
            return Database.Query<MsgSmsEntity>("select * from MsgSms where SerialNo = any(@SerialNos)", new { SerialNos = serialNos.ToArray() });
        }
    }
}
