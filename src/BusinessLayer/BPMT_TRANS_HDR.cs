using jCore;
using jCore.Data;
using System;
using System.Linq;
using System.Reflection;

namespace BusinessLayer
{
    /// <summary>
    /// One row of the table BPMT_TRANS_HDR (BPMT_TRANS_HDR.sql): each property is the column of the same name.
    /// </summary>
    public class BPMT_TRANS_HDR
    {
        public int TRANS_ID { get; set; }
        public string CERTIFICATE_NO { get; set; }
        public string POLICY_NO { get; set; }
        public string TRANS_DATE { get; set; }
        public int IS_CANCEL { get; set; }
        public string INSURER { get; set; }
        public string AGENT { get; set; }
        public string TYPE { get; set; }
        public string SECURITY_CODE { get; set; }
        public string BUSINESS_NAME { get; set; }
        public string BUSINESS_ADDRESS { get; set; }
        public string BRGY { get; set; }
        public string BUSINESS_TYPE { get; set; }
        public string AREA { get; set; }
        public string INCEPTION_DATE { get; set; }
        public string EXPIRY_DATE { get; set; }
        public string LGT { get; set; }
        public string VAT { get; set; }
        public string DOC_STAMPS { get; set; }
        public string PREMIUM { get; set; }
        public string TOTAL_INSURED { get; set; }

        // Every column but TRANS_ID, which the table numbers itself.
        static readonly PropertyInfo[] Columns = typeof(BPMT_TRANS_HDR).GetProperties().Where(c => c.Name != nameof(TRANS_ID)).ToArray();

        /// <summary>
        /// Loads the first row whose columns equal the parameters of the same names. Without such a row, nothing changes.
        /// </summary>
        public void Populate(ParameterCollection param)
        {
            var where = string.Join(" AND ", param.Select(p => p.ParameterName + " = @" + p.ParameterName));
            Database.Execute("SELECT * FROM BPMT_TRANS_HDR WHERE " + where + " ORDER BY TRANS_ID LIMIT 1", param, command =>
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        foreach (var column in GetType().GetProperties())
                            column.SetValue(this, reader[column.Name] is DBNull ? null : reader[column.Name]);
                }
                return 0;
            });
        }

        /// <summary>
        /// Adds this object as a new row, and takes the TRANS_ID that the table gives it.
        /// </summary>
        public void Insert()
        {
            TRANS_ID = Database.Execute("INSERT INTO BPMT_TRANS_HDR (" + string.Join(", ", Columns.Select(c => c.Name))
                + ") VALUES (" + string.Join(", ", Columns.Select(c => "@" + c.Name)) + ") RETURNING TRANS_ID",
                Values(), command => (int)command.ExecuteScalar());
        }

        /// <summary>
        /// Writes this object's columns into the row with its TRANS_ID.
        /// </summary>
        public void Update()
        {
            var param = Values();
            param.AddSqlInputParameter(nameof(TRANS_ID), TRANS_ID);
            Database.Execute("UPDATE BPMT_TRANS_HDR SET " + string.Join(", ", Columns.Select(c => c.Name + " = @" + c.Name))
                + " WHERE TRANS_ID = @TRANS_ID", param, command => command.ExecuteNonQuery());
        }

        ParameterCollection Values()
        {
            var param = new ParameterCollection();
            foreach (var column in Columns)
                param.AddSqlInputParameter(column.Name, column.GetValue(this));
            return param;
        }
    }
}
