/*
 * Pulls insurance transaction records from a web API one day at a time and saves each one to the
 * database through the BPMT_TRANS_HDR business object. Main starts an hourly timer whose handler
 * only logs a timestamp, then runs Process. Process walks a fixed date range, downloads each day's
 * JSON, deserializes it into Root and CGI_MODEL, and upserts each record. The upsert looks up a
 * row by business name and transaction date, updates it when found and inserts it otherwise.
 * RunDown does the same for a single day with an asynchronous download, waiting on a local flag
 * its handler sets. Process ends the program with Environment.Exit.
 */
using BusinessLayer;
using jCore;
using jCore.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Timers;

namespace ConsoleApp1
{
    class Program
    {

        /// <summary>
        /// The date filters are appended with "&amp;", so this value must already carry a query
        /// string. When set, the environment variable wins over the fallback.
        /// </summary>
        static string baseUrl = Environment.GetEnvironmentVariable("INSURANCE_API_URL") ?? "http://insurance-registry.example/pages/api.php?key=YOUR_API_KEY";
        static DateTime NextExecution;
        static void Main(string[] args)
        {

            System.Timers.Timer t = new System.Timers.Timer();
            t.Enabled = true;
            // 3600000 ms is one hour. Elapsed runs on a thread-pool thread and only prints a
            // timestamp, so it shows output only while Process is still running.
            t.Interval = 3600000;
            t.Elapsed += t_elapsed;

            // Process ends with Environment.Exit, so Main never returns normally.
            Process();
        }


        static void t_elapsed(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("Executed: " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss tt"));
        }

        /// <summary>
        /// Matches the response body, a JSON object with a records array. Json.NET matches property
        /// names case-insensitively.
        /// </summary>
        public class Root
        {
            public List<CGI_MODEL> records { get; set; }
        }

        /// <summary>
        /// Every field is kept as the string received. Only isCancel is converted, with int.Parse,
        /// when mapped, and a non-integer value throws FormatException.
        /// </summary>
        public class CGI_MODEL
        {
            public string certificateNumber { get; set; }
            public string policyNumber { get; set; }
            public string transactionDate { get; set; }
            public string isCancel { get; set; }
            public string insurer { get; set; }
            public string agent { get; set; }
            public string type { get; set; }
            public string securitycode { get; set; }
            public string businessId { get; set; }
            public string businessName { get; set; }
            public string businessAddress { get; set; }
            public string brgy { get; set; }
            public string businessType { get; set; }
            public string area { get; set; }
            public string inceptionDate { get; set; }
            public string expiryDate { get; set; }
            public string lgt { get; set; }
            public string vat { get; set; }
            public string docStamps { get; set; }
            public string premium { get; set; }
            public string totalSumInsured { get; set; }

        }


        /// <summary>
        /// Yields each date from from to thru inclusive, with the time of day dropped. Equal days
        /// yield one value, and from later than thru yields nothing. Dates are produced lazily as
        /// the caller iterates.
        /// </summary>
        public static IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }

        static void Process()
        {
            var processed = false;

            // Both ends are included, so every day between them, the last one too, gets its own
            // request.
            var date_from = "2019-01-01";
            var date_to = "2019-01-31";

            foreach (var day in EachDay(DateTime.Parse(date_from), DateTime.Parse(date_to)))
            {
                Console.WriteLine(day.ToString("yyyy-MM-dd"));

                // A fresh client per day, disposed when that day's block ends.
                using (WebClient client = new WebClient())
                {
                    // date_from and date_to are the same day, so each response covers exactly one
                    // day. DownloadString throws WebException on a failed request, and since
                    // nothing catches it, the run stops there.
                    Uri uri = new Uri(baseUrl + "&date_from=" + day.ToString("yyyy-MM-dd") + "&date_to=" + day.ToString("yyyy-MM-dd"));

                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                    string json = client.DownloadString(uri);


                    // If the body has no records array, response.records is null and the foreach
                    // below throws.
                    Root response = JsonConvert.DeserializeObject<Root>(json);
                    foreach (var item in response.records)
                    {

                        // Trans carries the API values and is the object saved. obj below serves
                        // only the lookup.
                        BPMT_TRANS_HDR Trans = new BPMT_TRANS_HDR
                        {
                            CERTIFICATE_NO = item.certificateNumber,
                            POLICY_NO = item.policyNumber,
                            TRANS_DATE = item.transactionDate,
                            IS_CANCEL = int.Parse(item.isCancel),
                            INSURER = item.insurer,
                            AGENT = item.agent,
                            TYPE = item.type,
                            SECURITY_CODE = item.securitycode,
                            BUSINESS_NAME = item.businessName,
                            BUSINESS_ADDRESS = item.businessAddress,
                            BRGY = item.brgy,
                            BUSINESS_TYPE = item.businessType,
                            AREA = item.area,
                            INCEPTION_DATE = item.inceptionDate,
                            EXPIRY_DATE = item.expiryDate,
                            LGT = item.lgt,
                            VAT = item.vat,
                            DOC_STAMPS = item.docStamps,
                            PREMIUM = item.premium,
                            TOTAL_INSURED = item.totalSumInsured

                        };

                        // The lookup key is business name plus transaction date. Certificate and
                        // policy numbers play no part, so two records sharing both values resolve
                        // to the same row.
                        ParameterCollection param = new ParameterCollection();
                        param.AddSqlInputParameter("BUSINESS_NAME", item.businessName);
                        param.AddSqlInputParameter("TRANS_DATE", item.transactionDate);

                        var obj = new BPMT_TRANS_HDR();
                        obj.Populate(param);

                        // A positive TRANS_ID after Populate counts as a match. Copying it onto
                        // Trans makes Update target that row; otherwise Insert adds a new one.
                        if (obj.TRANS_ID > 0)
                        {
                            Trans.TRANS_ID = obj.TRANS_ID;
                            Trans.Update();
                        }
                        else
                        {
                            Trans.Insert();
                        }
                    }
                }
            }

            processed = true;

            while (!processed)
            {
                continue;
            }

            // Exit code 0 ends the process, which also stops the timer.
            Environment.Exit(0);
        }

        /// <summary>
        /// Same upsert as Process for one fixed day, but the download runs asynchronously while
        /// this thread spins until the completion handler finishes.
        /// </summary>
        static void RunDown()
        {
            var processed = false;

            var date_from = "2019-01-29";
            var date_to = "2019-01-29";


            using (WebClient client = new WebClient())
            {
                Uri uri = new Uri(baseUrl + "&date_from=" + date_from + "&date_to=" + date_to);

                client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                // Runs once the download completes. e.Result throws if the download failed or was
                // cancelled. The lambda captures the local processed, so its assignment is what
                // ends the wait below.
                client.DownloadStringCompleted += new DownloadStringCompletedEventHandler((sender, e) =>
                {
                    Root response = JsonConvert.DeserializeObject<Root>(e.Result);
                    foreach (var item in response.records)
                    {

                        BPMT_TRANS_HDR Trans = new BPMT_TRANS_HDR
                        {
                            CERTIFICATE_NO = item.certificateNumber,
                            POLICY_NO = item.policyNumber,
                            TRANS_DATE = item.transactionDate,
                            IS_CANCEL = int.Parse(item.isCancel),
                            INSURER = item.insurer,
                            AGENT = item.agent,
                            TYPE = item.type,
                            SECURITY_CODE = item.securitycode,
                            BUSINESS_NAME = item.businessName,
                            BUSINESS_ADDRESS = item.businessAddress,
                            BRGY = item.brgy,
                            BUSINESS_TYPE = item.businessType,
                            AREA = item.area,
                            INCEPTION_DATE = item.inceptionDate,
                            EXPIRY_DATE = item.expiryDate,
                            LGT = item.lgt,
                            VAT = item.vat,
                            DOC_STAMPS = item.docStamps,
                            PREMIUM = item.premium,
                            TOTAL_INSURED = item.totalSumInsured

                        };

                        ParameterCollection param = new ParameterCollection();
                        param.AddSqlInputParameter("BUSINESS_NAME", item.businessName);
                        param.AddSqlInputParameter("TRANS_DATE", item.transactionDate);

                        var obj = new BPMT_TRANS_HDR();
                        obj.Populate(param);

                        if (obj.TRANS_ID > 0)
                        {
                            Trans.TRANS_ID = obj.TRANS_ID;
                            Trans.Update();
                        }
                        else
                        {
                            Trans.Insert();
                        }
                    }

                    Console.WriteLine("Process Completed Successfully!");
                    processed = true;
                    Console.WriteLine("");
                });

                // Returns at once; all record handling happens in the handler above.
                client.DownloadStringAsync(uri);
            }

            // Spins the CPU until the handler sets processed.
            while (!processed)
            {
                continue;
            }
        }

    }
}
