/*
 * Records currency credits and debits as ledger entries, stores them in a local SQLite database
 * and uploads them in batches to a server. Credit and Debit queue an entry on the EventProcessor.
 * One frame later, a background update task merges it into the Registry: a matching entry from the
 * same day absorbs it, otherwise it is appended. A 30-second pulse, or UploadLedger, snapshots up
 * to 1000 stored entries with MarkSent and posts them as JSON. A successful post flushes exactly
 * those entries from memory and disk, and a failure resets the snapshot so they are sent again.
 * Start must finish opening the database and loading saved entries before entries are stored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using Platform.Utility;
using SQLite4Unity3d;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Logger = Platform.Logging.Logger;

namespace Accounting
{
    /// <summary>
    /// Static front over a singleton instance; each public static call reaches the one
    /// EventProcessor held in m_ledger through Instance.
    /// </summary>
    public class Ledger
    {
        /// <summary>
        /// Entries store these values as their enum names, so renaming a member changes the stored
        /// and uploaded text; Default and Reset also make ToJSON add a "reset" flag.
        /// </summary>
        public enum Reason
        {
            Purchase,
            Reward,
            Gift,
            Refund,
            CSR,
            AdOffer,
            Consume,
            Convert,
            Default,
            Reset,
            Other,
            Unknown
        }

        private const string SUBSYSTEM = "Ledger";
        /// <summary>
        /// Stays null until StartInternal runs, and IsLedgerActive tests it to decide whether
        /// entries can be queued.
        /// </summary>
        private EventProcessor m_ledger;

        #region Public Methods
        /// <summary>
        /// Steps through StartInternal and re-yields each value, so the caller's coroutine waits
        /// both for client config and for the saved entries to finish loading.
        /// </summary>
        public static IEnumerator Start()
        {
            IEnumerator result = Instance.StartInternal();

            while (result.MoveNext())
                yield return result.Current;
        }

        /// <summary>
        /// Stops the processor, which closes the database, then destroys the singleton instance.
        /// </summary>
        public static void Stop()
        {
            Instance.StopInternal();
        }

        /// <summary>
        /// True only when the singleton exists and StartInternal has created the processor;
        /// otherwise every access logs an error and Credit, Debit and UploadLedger do nothing.
        /// </summary>
        public static bool IsLedgerActive
        {
            get
            {
                if (Singleton<Ledger>.HasInstance && Instance.m_ledger != null)
                    return true;

                Logger.LogError(SUBSYSTEM, "Ledger used but it is not active.");
                return false;
            }
        }

        /// <summary>
        /// The sign of a_amount is dropped, so a credit of -50 is stored as +50; a_balance is
        /// recorded as given, and the entry is only queued, not yet written.
        /// </summary>
        public static void Credit(string a_currencyID, long a_amount, long a_balance, PurchaseInfo a_purchaseInfo)
        {
            if (!IsLedgerActive)
                return;

            var amount = Math.Abs(a_amount);
            var entry = new Entry(a_currencyID, amount, a_balance, a_purchaseInfo);
            Instance.m_ledger.AddPending(entry);
        }

        /// <summary>
        /// Always stored as negative: a debit of 50 or of -50 both become -50.
        /// </summary>
        public static void Debit(string a_currencyID, long a_amount, long a_balance, PurchaseInfo a_purchaseInfo)
        {
            if (!IsLedgerActive)
                return;

            var amount = -Math.Abs(a_amount);
            var entry = new Entry(a_currencyID, amount, a_balance, a_purchaseInfo);
            Instance.m_ledger.AddPending(entry);
        }

        /// <summary>
        /// Starts an upload at once instead of waiting for the 30-second pulse; UploadInternal
        /// waits if another upload is already running.
        /// </summary>
        public static void UploadLedger()
        {
            if (IsLedgerActive)
                Instance.m_ledger.Upload();
        }

        /// <summary>
        /// A new GUID text with "-GC" appended, so every call returns a different reference.
        /// </summary>
        public static string CreateNewTransactionRefNum()
        {
            return Guid.NewGuid().ToString() + "-GC";
        }
        #endregion

        #region Class Members
        /// <summary>
        /// An item category made of a name and a PurchaseType, read from the "ItemTypes" text
        /// resource and kept in one shared table; two instances are equal when both name and type
        /// match.
        /// </summary>
        [JsonObject]
        [ETLObjectAttribute("purchase_type")]
        public sealed class ItemType : IEquatable<ItemType>
        {
            #region Private Members
            /// <summary>
            /// Used with a split count of 2, so only the first colon separates the name from the
            /// type name.
            /// </summary>
            private static char[] DELIM = new char[] { ':' };

            /// <summary>
            /// Keyed by item name; LoadTypes fills it and GetItemType reads from it.
            /// </summary>
            private static Dictionary<string, ItemType> sm_types = new Dictionary<string, ItemType>();
            /// <summary>
            /// Has an empty name and Consumable type; GetItemType returns it for unknown names, and
            /// Entry uses it when a purchase carries no item type.
            /// </summary>
            public static ItemType None = new ItemType(string.Empty, PurchaseType.Consumable); // Default entry
            #endregion

            /// <summary>
            /// Leaves the type as Unknown, so an instance built here is not equal to None, which
            /// uses Consumable.
            /// </summary>
            public ItemType()
            {
                m_name = string.Empty;
                m_type = PurchaseType.Unknown;
            }

            private ItemType(string a_name, PurchaseType a_type)
            {
                m_name = a_name;
                m_type = a_type;
            }

            #region Public Members
            [JsonIgnore]
            public PurchaseType Type { get { return m_type; } }

            /// <summary>
            /// Defers to the == operator, so equality is by name and type, not by reference.
            /// </summary>
            public bool Equals(ItemType other)
            {
                return this == other;
            }

            public override bool Equals(object obj)
            {
                bool eq = false;

                if (obj is ItemType)
                {
                    var type = obj as ItemType;
                    eq = (this == type);
                }

                return eq;
            }

            /// <summary>
            /// Hashes only the name, which stays consistent with == because equal instances always
            /// share a name.
            /// </summary>
            public override int GetHashCode()
            {
                return m_name.GetHashCode();
            }
            #endregion

            #region Static Public Members
            /// <summary>
            /// Returns None for any name not in the table, including every name looked up before
            /// LoadTypes has run.
            /// </summary>
            public static ItemType GetItemType(string a_type)
            {
                ItemType found = null;
                if(sm_types.TryGetValue(a_type, out found))
                {
                    return found;
                }

                return None;
            }

            /// <summary>
            /// Each resource line is either "name" or "name:TypeName". A line with no colon gets
            /// PurchaseType.Unknown, and if a name repeats, the first line wins. The table is
            /// cleared only when the resource exists, so a missing resource leaves the earlier
            /// table in place.
            /// </summary>
            public static void LoadTypes()
            {
                Stream data = null;
                TextAsset asset = Resources.Load<TextAsset>("ItemTypes");
                if (asset != null)
                {
                    data = new MemoryStream(asset.bytes);
                }

                if (data != null)
                {
                    sm_types.Clear();

                    StreamReader tblFile = new StreamReader(data);
                    while (!tblFile.EndOfStream)
                    {
                        var line = tblFile.ReadLine();
                        var values = line.Split(DELIM, 2);
                        // Enum.Parse throws on a type name that is not a PurchaseType member,
                        // which stops loading partway through after the table has already been
                        // cleared.
                        PurchaseType purchaseType = values.Length > 1 ? (PurchaseType)Enum.Parse(typeof(PurchaseType), values[1]) : PurchaseType.Unknown;

                        if(!sm_types.ContainsKey(values[0]))
                            sm_types.Add(values[0], new ItemType(values[0], purchaseType));
                    }

                    tblFile.Close();
                    data.Close();
                }
            }

            /// <summary>
            /// This conversion lets an ItemType be assigned to Entry's string itemType field; null
            /// becomes an empty string.
            /// </summary>
            public static implicit operator string(ItemType a_type)
            {
                return a_type != null ? a_type.m_name : string.Empty;
            }

            /// <summary>
            /// ReferenceEquals is used for the null checks so this operator does not call itself;
            /// two nulls compare equal, and one null never equals a non-null.
            /// </summary>
            public static bool operator ==(ItemType a, ItemType b)
            {
                bool aNull = object.ReferenceEquals(null, a);
                bool bNull = object.ReferenceEquals(null, b);

                return object.ReferenceEquals(a, b) || (aNull && bNull) || (!aNull && !bNull && a.m_name == b.m_name && a.m_type == b.m_type);
            }

            public static bool operator !=(ItemType a, ItemType b)
            {
                return !(a == b);
            }
            #endregion

            #region Data Members
            /// <summary>
            /// The same name goes to JSON as "Name" and to ETL output as "item_type".
            /// </summary>
            [JsonProperty("Name")]
            [ETLData(Name = "item_type")]
            private string m_name;

            [ETLData(Name = "purchase_type")]
            [JsonProperty("Type")]
            private PurchaseType m_type;
            #endregion
        }

        /// <summary>
        /// One ledger row, kept in the SQLite table "ledger"; an entryId of -1 means the row has
        /// not been inserted yet.
        /// </summary>
        [JsonObject]
        [Serializable]
        [TableAttribute("ledger")]
        private class Entry : IComparable<Entry>
        {
            /// <summary>
            /// LoadLocal's query builds entries through this constructor before filling the columns
            /// from each row.
            /// </summary>
            public Entry()
            {
                entryId = -1;
                cid = string.Empty;
                transRefNum = string.Empty;
                currencyType = string.Empty;
                amount = 0;
                balance = 0;
                itemType = string.Empty;
                itemId = null;
                itemQuantity = 0;
                reason = string.Empty;
                traceId = string.Empty;
                startTime = System.DateTime.Now;
                endTime = System.DateTime.Now;
            }

            /// <summary>
            /// Captures the current CID and local time, and creates a fresh traceId; start and end
            /// time begin equal, and endTime only moves when another entry is merged in.
            /// </summary>
            public Entry(string a_currencyID, long a_amount, long a_balance, PurchaseInfo a_purchaseInfo)
            {
                entryId = -1;
                cid = LoginIDs.CID;
                transRefNum = a_purchaseInfo.transactionReferenceNumber;
                currencyType = a_currencyID;
                amount = a_amount;
                balance = a_balance;
                itemType = a_purchaseInfo.itemType ?? ItemType.None;
                // templateId is unsigned, so this test matches only 0; a null itemId is then left
                // out of the upload JSON.
                itemId = a_purchaseInfo.templateId <= 0 ? null : a_purchaseInfo.templateId.ToString();
                itemQuantity = a_purchaseInfo.quantity;
                reason = a_purchaseInfo.reason.ToString();
                traceId = Guid.NewGuid().ToString();
                startTime = DateTime.Now;
                endTime = DateTime.Now;
            }

            #region Public Fields
            /// <summary>
            /// Set by SQLite on insert; ToJSON also sends it as "sequenceId".
            /// </summary>
            [PrimaryKeyAttribute, AutoIncrementAttribute]
            [JsonIgnore]
            public int entryId { get; set; }

            public string cid { get; set; }
            public string transRefNum { get; set; }
            public string currencyType { get; set; }
            public long amount { get; set; }
            public long balance { get; set; }
            public string itemId { get; set; }
            public string itemType { get; set; }
            public int itemQuantity { get; set; }
            public string reason { get; set; }
            public string traceId { get; set; }
            public DateTime startTime { get; set; }
            public DateTime endTime { get; set; }
            #endregion

            /// <summary>
            /// A negative entryId means the row is new, so it is inserted; any other value updates
            /// the existing row. This lets a merged aggregate be rewritten in place rather than
            /// duplicated.
            /// </summary>
            public void Store(SQLiteConnection a_connection)
            {
                if (entryId < 0)
                {
                    if (a_connection.Insert(this) > 0)
                    {
                        // Reads back the rowid just inserted on this connection, so later Store
                        // calls update this same row.
                        entryId = a_connection.CreateCommand("SELECT last_insert_rowid()").ExecuteScalar<int>();
                    }
                }
                else
                {
                    a_connection.Update(this);
                }
            }

            /// <summary>
            /// SQLite deletes the row by its primary key, entryId.
            /// </summary>
            public void Remove(SQLiteConnection a_connection)
            {
                a_connection.Delete(this);
            }

            /// <summary>
            /// Orders entries by start time; a null argument sorts before this entry.
            /// </summary>
            public int CompareTo(Entry a_other)
            {
                if (a_other == null)
                    return 1;

                return startTime.CompareTo(a_other.startTime);
            }

            /// <summary>
            /// Folds a later entry into this one: amounts and quantities are summed, and endTime
            /// moves forward. The balance moves by the incoming amount, and the incoming balance is
            /// ignored. Example: amount 10 and balance 110, plus an incoming amount of 5, gives
            /// amount 15 and balance 115.
            /// </summary>
            public void Add(Entry a_right)
            {
                amount += a_right.amount;
                balance += a_right.amount;
                itemQuantity += a_right.itemQuantity;
                endTime = a_right.endTime;
            }

            /// <summary>
            /// Concatenates the same fields Combinable compares and serves as the aggregate key in
            /// Registry.Update. Different values can concatenate to the same text ("ab"+"c" and
            /// "a"+"bc"), which is why Update still calls Combinable after a key match.
            /// </summary>
            public override int GetHashCode()
            {
                return (cid + transRefNum + currencyType + itemType + itemId + reason).GetHashCode();
            }

            /// <summary>
            /// Compares only identity fields: cid, transaction reference, currency, item type, item
            /// id and reason. Amounts, balances, quantities and times may differ.
            /// </summary>
            public bool Combinable(Entry a_otherEntry)
            {
                if (a_otherEntry == null)
                    return false;

                if (cid != a_otherEntry.cid)
                    return false;

                if (transRefNum != a_otherEntry.transRefNum)
                    return false;

                if (currencyType != a_otherEntry.currencyType)
                    return false;

                if (itemType != a_otherEntry.itemType)
                    return false;

                if (itemId != a_otherEntry.itemId)
                    return false;

                if (reason != a_otherEntry.reason)
                    return false;

                return true;
            }

            /// <summary>
            /// Builds the object sent for one entry. itemId is present only when set. Times are
            /// converted from local time to UTC Unix milliseconds. "reset" is added only for the
            /// Default and Reset reasons.
            /// </summary>
            public JObject ToJSON()
            {
                JObject entryObj = new JObject();

                entryObj.Add(new JProperty("cid", cid));
                entryObj.Add(new JProperty("transRefNum", transRefNum));
                entryObj.Add(new JProperty("currencyType", currencyType));
                entryObj.Add(new JProperty("amount", amount));
                entryObj.Add(new JProperty("balance", balance));
                if (itemId != null)
                {
                    entryObj.Add(new JProperty("itemId", itemId));
                }
                entryObj.Add(new JProperty("itemType", itemType));
                entryObj.Add(new JProperty("itemQuantity", itemQuantity));
                entryObj.Add(new JProperty("reason", reason));
                entryObj.Add(new JProperty("traceId", traceId));
                entryObj.Add(new JProperty("startTime", new DateTimeOffset(startTime.ToUniversalTime()).ToUnixTimeMilliseconds()));
                entryObj.Add(new JProperty("endTime", new DateTimeOffset(endTime.ToUniversalTime()).ToUnixTimeMilliseconds()));
                if (reason == Ledger.Reason.Default.ToString() || reason == Ledger.Reason.Reset.ToString())
                {
                    entryObj.Add(new JProperty("reset", "true"));
                }
                entryObj.Add(new JProperty("sequenceId", entryId));

                return entryObj;
            }
        }
        #endregion

        #region Static Protected Methods
        /// <summary>
        /// Appends "updateBalanceBatch" to the configured "LedgerURL"; if the setting is missing,
        /// the null joins as empty text and only "updateBalanceBatch" remains.
        /// </summary>
        public static string LedgerUrl { get { return ClientConfig.Instance().Get("LedgerURL", (string)null) + "updateBalanceBatch"; } }

        private static Ledger Instance { get { return Singleton<Ledger>.Instance(); } }
        #endregion

        #region Instance Private Methods
        /// <summary>
        /// Polls once per frame until client config is initialized. m_ledger is assigned before the
        /// load finishes, so IsLedgerActive is already true and entries can be queued while saved
        /// rows are still loading.
        /// </summary>
        private IEnumerator StartInternal()
        {
            while (!ClientConfig.Instance().IsInitialized)
            {
                yield return null;
            }

            m_ledger = new EventProcessor();
            yield return Runnable.Run(m_ledger.Start(), "LedgerStart");
        }

        /// <summary>
        /// Stops the processor first, so the database closes before the singleton is destroyed.
        /// </summary>
        private void StopInternal()
        {
            if (m_ledger != null)
                m_ledger.Stop();

            Singleton<Ledger>.DestroyInstance(this);
        }
        #endregion

        #region EventProcessor Class
        /// <summary>
        /// Runs ledger work as tasks queued with AddTask. Each task does its work in Process and
        /// then runs Complete as a coroutine; callers poll IsComplete to wait for it.
        /// </summary>
        private class EventProcessor : TaskProcessor
        {
            /// <summary>
            /// Process turns the batch into a single "data" form field shaped as {"transactions":
            /// [...]}. Complete adds cid, posts the form and waits for the reply. UploadCompleted
            /// is set only when the request succeeds and the response status is 0.
            /// </summary>
            private class UploadLedgerTask : BackgroundTask
            {
                private Entry[] m_entriesToProcess;
                /// <summary>
                /// Taken in the constructor, so the logged time includes the time the task waited
                /// in the queue.
                /// </summary>
                private float m_startTime;
                private WWWForm m_formData = new WWWForm();

                public bool UploadCompleted { get; private set; }

                public UploadLedgerTask(Entry[] a_entriesToProcess)
                {
                    Logger.LogStatus(SUBSYSTEM, string.Format("Processing {0} Ledger entries for Upload...", a_entriesToProcess.Length));
                    m_entriesToProcess = a_entriesToProcess;
                    m_startTime = Time.realtimeSinceStartup;
                }

                public override void Process()
                {
                    JArray transactionList = new JArray();

                    foreach (Entry e in m_entriesToProcess)
                    {
                        transactionList.Add(e.ToJSON());
                    }

                    JsonSerializerSettings dateSerializationOverride = new JsonSerializerSettings();
                    dateSerializationOverride.Converters.Add(new UnixEpochDateTimeExport());
                    // The doubled braces produce literal braces around the serialized array.
                    string transactions = string.Format("{{\"transactions\": {0}}}", JsonConvert.SerializeObject(transactionList));
                    m_formData.AddField("data", transactions);
                }

                public override IEnumerator Complete()
                {
                    // Logs a range from the elapsed time minus one frame, clamped at 0, up to the
                    // full elapsed time; for example, 120 ms elapsed with a 16 ms frame logs
                    // "104.00-120.00 ms".
                    float taskDeltaMS = (Time.realtimeSinceStartup - m_startTime) * 1000.0f;
                    Logger.LogStatus(SUBSYSTEM, $"Uploading Ledger, JSON construction {Mathf.Max(taskDeltaMS - (Time.deltaTime * 1000.0f), 0.0f):0.00}-{taskDeltaMS:0.00} ms");

                    string cid = LoginIDs.CID;
                    m_formData.AddField("cid", cid);

                    var request = OBMELIO.RequestContentsWithTransaction(LedgerUrl, cid, m_formData);

                    while (!request.isDone)
                    {
                        yield return null;
                    }

                    // A transport failure, a reply with no JSON, or a non-zero status all leave
                    // UploadCompleted false, so UploadInternal calls ResetFlush and the batch is
                    // sent again later.
                    if (request.Status == OBMELIO.Status.Success)
                    {
                        JObject responseJson = request.json;
                        if (responseJson != null)
                        {
                            int status = responseJson.Value<int>("status");
                            if (status != 0)
                            {
                                Logger.LogError(SUBSYSTEM, $"Request failed, error: ({status}) {responseJson.Value<string>("statusMessage")}");
                            }
                            else
                            {
                                // A failure on a single entry is only logged; the batch still
                                // counts as uploaded and is flushed.
                                JArray results = responseJson.Value<JArray>("result");
                                if (results != null)
                                {
                                    foreach (JObject entryResult in results.Children())
                                    {
                                        int entryStatus = entryResult.Value<int>("status");
                                        if (entryStatus != 0)
                                        {
                                            string entryError = entryResult.Value<string>("statusMessage");
                                            Logger.LogError(SUBSYSTEM, $"Entry upload failure: {entryError}");
                                        }
                                    }
                                }

                                UploadCompleted = true;
                            }
                        }
                        else
                        {
                            Logger.LogError(SUBSYSTEM, "Ledger Upload failure: No application/json response.");
                        }
                    }
                    else
                    {
                        Logger.LogError(SUBSYSTEM, $"Ledger Upload failure: {request.error}");
                    }
                }
            }

            /// <summary>
            /// Deletes the batch marked by MarkSent from the database and the in-memory list after
            /// a successful upload.
            /// </summary>
            private class FlushRegistryTask : BackgroundTask
            {
                private Registry m_registryToFlush;
                private float m_startTime;

                public FlushRegistryTask(Registry a_toFlush)
                {
                    m_registryToFlush = a_toFlush;
                    m_startTime = Time.realtimeSinceStartup;
                }

                public override void Process()
                {
                    m_registryToFlush.Flush();
                }

                public override IEnumerator Complete()
                {
                    float taskDeltaMS = (Time.realtimeSinceStartup - m_startTime) * 1000.0f;
                    Logger.LogStatus(SUBSYSTEM, $"Flush Task complete in {Mathf.Max(taskDeltaMS - (Time.deltaTime * 1000.0f), 0.0f):0.00}-{taskDeltaMS:0.00} ms");
                    yield break;
                }
            }

            /// <summary>
            /// Replaces the registry's in-memory entries with the rows saved in the database.
            /// </summary>
            private class LoadRegistryTask : BackgroundTask
            {
                private Registry m_registryToLoad;
                private float m_startTime;

                public LoadRegistryTask(Registry a_toLoad)
                {
                    m_registryToLoad = a_toLoad;
                    m_startTime = Time.realtimeSinceStartup;
                }

                public override void Process()
                {
                    m_registryToLoad.LoadLocal();
                }

                public override IEnumerator Complete()
                {
                    float taskDeltaMS = (Time.realtimeSinceStartup - m_startTime) * 1000.0f;
                    Logger.LogStatus(SUBSYSTEM, $"Load Task complete in {Mathf.Max(taskDeltaMS - (Time.deltaTime * 1000.0f), 0.0f):0.00}-{taskDeltaMS:0.00} ms");
                    yield break;
                }
            }

            /// <summary>
            /// Merges one frame's queued entries into the registry and database.
            /// </summary>
            private class UpdateRegistryTask : BackgroundTask
            {
                private Registry m_registryToUpdate;
                private float m_startTime;
                private List<Entry> m_entries = new List<Entry>();

                public UpdateRegistryTask(Registry a_toUpdate, List<Entry> a_entries)
                {
                    m_registryToUpdate = a_toUpdate;
                    // ApplyUpdate swaps in a new pending list right after creating this task, so
                    // no more entries are added to the list this task holds.
                    m_entries = a_entries;
                    m_startTime = Time.realtimeSinceStartup;
                }

                public override void Process()
                {
                    m_registryToUpdate.Update(m_entries);
                }

                public override IEnumerator Complete()
                {
                    float taskDeltaMS = (Time.realtimeSinceStartup - m_startTime) * 1000.0f;
                    Logger.LogStatus(SUBSYSTEM, $"Update Task complete in {Mathf.Max(taskDeltaMS - (Time.deltaTime * 1000.0f), 0.0f):0.00}-{taskDeltaMS:0.00} ms");
                    yield break;
                }
            }

            #region Public Methods
            /// <summary>
            /// Opens the database before starting the processor and queuing the load, so the load
            /// task reads from an open connection; the coroutine finishes once saved entries are
            /// loaded.
            /// </summary>
            public IEnumerator Start()
            {
                Logger.LogStatus(SUBSYSTEM, "Ledger - Start");

                m_registry.Start();

                base.Start();

                Logger.LogStatus(SUBSYSTEM, "Adding Load Task");

                LoadRegistryTask loadTask = new LoadRegistryTask(m_registry);
                this.AddTask(loadTask);

                while (!loadTask.IsComplete)
                    yield return null;
            }

            /// <summary>
            /// Closes the database before stopping the base processor.
            /// </summary>
            public void Stop()
            {
                m_registry.Stop();

                base.Stop();
            }

            /// <summary>
            /// The first entry in a frame schedules ApplyUpdate, and entries added later in that
            /// frame join the same list. A pulse is started only when none is running.
            /// </summary>
            public void AddPending(Entry a_entry)
            {
                m_pendingEntries.Add(a_entry);
                if (!m_updatePending)
                {
                    m_updatePending = true;
                    Runnable.Run(ApplyUpdate(), "LedgerApplyUpdateWait");
                }

                if (!m_uploadActive)
                {
                    Logger.LogStatus(SUBSYSTEM, "Starting Update Pulse");

                    Runnable.Run(PulseUpdate(), "LedgerPulseUpdate");
                }
            }
            #endregion

            #region Private Class Methods
            /// <summary>
            /// Waits one frame so every entry queued in that frame goes into one update task;
            /// clearing m_updatePending last lets the next AddPending schedule a new update.
            /// </summary>
            IEnumerator ApplyUpdate()
            {
                // Hold on just a little bit.
                yield return null;

                // Add to storage
                UpdateRegistryTask updateTask = new UpdateRegistryTask(m_registry, m_pendingEntries);
                Logger.LogStatus(SUBSYSTEM, "Adding Update Task");
                this.AddTask(updateTask);

                m_pendingEntries = new List<Entry>();
                m_updatePending = false;
            }

            /// <summary>
            /// Uploads every 30 real-time seconds for as long as entries remain after an upload.
            /// Failed or skipped uploads leave entries in place, so the pulse keeps retrying; once
            /// the registry is empty it stops, and AddPending starts a new one.
            /// </summary>
            IEnumerator PulseUpdate()
            {
                m_uploadActive = true;

                bool cont = true;
                while (cont == true)
                {
                    // Now wait til we need to upload
                    yield return new WaitForSecondsRealtime(30.0f);

                    yield return Runnable.Run(UploadInternal(), "LedgerPulseUpload");
                    cont = !m_registry.IsEmpty;
                }

                m_uploadActive = false;
            }
            #endregion

            #region Public Methods
            public void Upload()
            {
                Runnable.Run(UploadInternal(), "LedgerUpload");
            }
            #endregion

            #region Private Class Methods
            /// <summary>
            /// The m_uploadingLedger wait stops the pulse and UploadLedger from overlapping, so
            /// MarkSent, Flush and ResetFlush always act on one batch at a time. Uploads happen
            /// only on full mobile or Wi-Fi reachability; otherwise entries wait for the next
            /// attempt.
            /// </summary>
            IEnumerator UploadInternal()
            {
                while (m_uploadingLedger == true)
                {
                    yield return null;
                }
                m_uploadingLedger = true;

                if (!m_registry.IsEmpty)
                {
                    if (Reachability.CurrentStatus == ReachabilityStatus.Mobile_Full || Reachability.CurrentStatus == ReachabilityStatus.WiFi_Full)
                    {
                        // The snapshot is the first stored entries, up to 1000, and Flush later
                        // removes exactly that many from the front.
                        Entry[] toUpload = m_registry.MarkSent();

                        UploadLedgerTask uploadTask = new UploadLedgerTask(toUpload);
                        Logger.LogStatus(SUBSYSTEM, "Adding Upload Task");
                        this.AddTask(uploadTask);

                        while (!uploadTask.IsComplete)
                            yield return null;

                        if (uploadTask.UploadCompleted)
                        {
                            FlushRegistryTask flushTask = new FlushRegistryTask(m_registry);

                            Logger.LogStatus(SUBSYSTEM, "Adding Flush Task");
                            this.AddTask(flushTask);

                            while (!flushTask.IsComplete)
                                yield return null;
                        }
                        else
                        {
                            // Clears the in-flight count so IsEmpty counts the batch again and the
                            // next MarkSent resends it.
                            m_registry.ResetFlush();
                        }
                    }
                }

                m_uploadingLedger = false;
            }
            #endregion

            #region Data Members
            Registry m_registry = new Registry();
            /// <summary>
            /// Entries queued since the last ApplyUpdate.
            /// </summary>
            List<Entry> m_pendingEntries = new List<Entry>();
            /// <summary>
            /// True while an ApplyUpdate is scheduled for the current frame.
            /// </summary>
            bool m_updatePending;
            /// <summary>
            /// True while a PulseUpdate loop is running.
            /// </summary>
            bool m_uploadActive;
            /// <summary>
            /// True while UploadInternal holds the upload; other callers spin on it.
            /// </summary>
            bool m_uploadingLedger;
            #endregion
        }
        #endregion

        #region Registry Class
        /// <summary>
        /// Keeps entries in insertion order in m_storage, mirrored in SQLite. m_aggregate points
        /// each identity key at the latest entry that can still absorb merges.
        /// </summary>
        private class Registry
        {
            private const string m_dbPrefix = "URI=file:";
            /// <summary>
            /// Largest number of entries sent in one upload.
            /// </summary>
            private const int m_entryUploadMax = 1000;

            /// <summary>
            /// The database file lives in the stable files directory as Ledger.db.
            /// </summary>
            private string m_fileName = OS.GetStableFilesDirectory(false) + "/Ledger.db";
            private SQLiteConnection m_dbConnection;
            /// <summary>
            /// MarkSent clears this map, so entries already in an upload batch are never merged
            /// into afterwards; new activity starts fresh rows instead.
            /// </summary>
            private Dictionary<int, Entry> m_aggregate = new Dictionary<int, Entry>();
            private List<Entry> m_storage = new List<Entry>();
            private readonly object m_lock = new object();

            /// <summary>
            /// Number of entries at the front of m_storage that belong to the batch in flight; 0
            /// when no batch is in flight.
            /// </summary>
            private int m_flushCount;

            #region Public Methods
            /// <summary>
            /// Loads item types first so entries can resolve them. The database file is created
            /// only when missing, and CreateTable makes sure the ledger table exists.
            /// </summary>
            public void Start()
            {
                ItemType.LoadTypes();

                Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

                SQLiteOpenFlags flags = SQLiteOpenFlags.ReadWrite;
                if (!File.Exists(m_fileName))
                    flags |= SQLiteOpenFlags.Create;

                m_dbConnection = new SQLiteConnection(m_fileName, flags, false);
                // Waits up to 500 ms for a database lock before a statement fails.
                m_dbConnection.BusyTimeout = TimeSpan.FromMilliseconds(500);
                m_dbConnection.CreateTable<Entry>();
            }

            public void Stop()
            {
                if (m_dbConnection != null)
                {
                    m_dbConnection.Close();
                    m_dbConnection = null;
                }
            }

            /// <summary>
            /// For each entry, a stored aggregate with the same key, matching identity fields and
            /// the same calendar day absorbs it, and its row is rewritten. Otherwise the entry is
            /// appended, becomes the new aggregate for its key, and is inserted. Example: two -5
            /// debits with the same reference on one day give one row of -10.
            /// </summary>
            public void Update(List<Entry> a_data)
            {
                lock (m_lock)
                foreach (Entry e in a_data)
                {
                    bool add = false;
                    int entryHash = e.GetHashCode();
                    Entry current = null;
                    if (m_aggregate.TryGetValue(entryHash, out current))
                    {
                        // Uses local start dates, so entries at 23:59 and 00:01 the next day stay
                        // as separate rows.
                        if (current.Combinable(e) && current.startTime.Year == e.startTime.Year && current.startTime.DayOfYear == e.startTime.DayOfYear)
                        {
                            current.Add(e);
                            current.Store(m_dbConnection);

                            add = true;
                        }
                    }

                    if (!add)
                    {
                        m_storage.Add(e);
                        m_aggregate[entryHash] = e;

                        e.Store(m_dbConnection);
                    }
                }
            }

            /// <summary>
            /// Entries already in flight do not count, so a registry holding only the current batch
            /// reads as empty.
            /// </summary>
            public bool IsEmpty { get { return (m_storage.Count - m_flushCount) <= 0; } }

            /// <summary>
            /// Rebuilds only the list; m_aggregate is not refilled, so reloaded rows do not absorb
            /// new entries.
            /// </summary>
            public void LoadLocal()
            {
                m_storage = new List<Entry>();
                var entries = m_dbConnection.DeferredQuery<Entry>("SELECT * from ledger");
                foreach (var entry in entries)
                {
                    m_storage.Add(entry);
                }
            }

            /// <summary>
            /// Runs under the same lock as Update, so the snapshot and the aggregate reset happen
            /// together while no merge is in progress.
            /// </summary>
            public Entry[] MarkSent()
            {
                lock (m_lock)
                {
                    m_aggregate.Clear();

                    // Example: with 1500 stored entries, 1000 are sent and 500 remain for the next
                    // upload.
                    m_flushCount = Math.Min(m_storage.Count, m_entryUploadMax);
                    Entry[] markedSending = new Entry[m_flushCount];
                    m_storage.CopyTo(0, markedSending, 0, m_flushCount);

                    return markedSending;
                }
            }

            public void ResetFlush()
            {
                m_flushCount = 0;
            }

            /// <summary>
            /// Removes entries from the last index down to 0, so earlier indices stay valid during
            /// RemoveAt. Entries appended after the snapshot sit beyond m_flushCount and are kept.
            /// </summary>
            public void Flush()
            {
                for (int i = m_flushCount - 1; i > -1; --i)
                {
                    var entry = m_storage[i];
                    entry.Remove(m_dbConnection);
                    m_storage.RemoveAt(i);
                }
                m_flushCount = 0;
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Describes the cause of a balance change. Entry copies templateId, itemType, quantity,
    /// transactionReferenceNumber and reason; transactionType and gameDetails are not part of an
    /// Entry.
    /// </summary>
    public class PurchaseInfo
    {
        /// <summary>
        /// itemType is left null here, and Entry then records ItemType.None.
        /// </summary>
        public PurchaseInfo(Ledger.Reason a_reason)
        {
            reason = a_reason;
            quantity = 0;
            templateId = 0;
            transactionType = string.Empty;
            transactionReferenceNumber = string.Empty;
            gameDetails = string.Empty;
        }

        public uint templateId { get; set; }

        public Ledger.ItemType itemType { get; set; }

        public int quantity { get; set; }

        public string transactionType { get; set; }
        public string transactionReferenceNumber { get; set; }
        public Ledger.Reason reason { get; set; }
        public string gameDetails { get; set; }

        /// <summary>
        /// Empty strings are printed as "null", so the output always has seven space-separated
        /// fields.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3} {4} {5} {6}",
                                  templateId,
                                  itemType == null ? "null" : itemType.ToString(),
                                  quantity,
                                  string.IsNullOrEmpty(transactionType) ? "null" : transactionType,
                                  string.IsNullOrEmpty(transactionReferenceNumber) ? "null" : transactionReferenceNumber,
                                  reason.ToString(),
                                  string.IsNullOrEmpty(gameDetails) ? "null" : gameDetails);
        }
    }
}
