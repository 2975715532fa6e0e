/*
 * Persists purchase receipts and per-transaction creation progress in a SQLite file under the
 * stable files directory. Each receipt ID maps to a transaction reference and state, and each
 * reference maps to a comma-separated list of created product IDs, which lets HasCreatedItem tell
 * which products of a transaction were already granted. Remove drops a receipt together with its
 * reference's creation list.
 */
using System;
using System.IO;
using System.Linq;
using static Store.Purchasing;
using SQLite4Unity3d;

namespace Store
{
class TransactionReceiptDB : Singleton<TransactionReceiptDB>
{
	private const string m_dbPrefix = "URI=file:";
	
	private SQLiteConnection m_dbConnection;
	
    private string m_fileName = OS.GetStableFilesDirectory() + "/Transactions.db";
	
	public TransactionReceiptDB()
	{
       SQLiteOpenFlags dbFlags = SQLiteOpenFlags.ReadWrite;
       // The Create flag is added only when the file is missing; otherwise the existing file is
       // opened read-write.
       if (!File.Exists(m_fileName))
           dbFlags |= SQLiteOpenFlags.Create;
	     
        m_dbConnection = new SQLiteConnection(m_fileName, dbFlags);
        // If the database is locked, operations wait up to 500 ms for the lock.
        m_dbConnection.BusyTimeout = TimeSpan.FromMilliseconds(500);
            
        // Init DB
        m_dbConnection.CreateTable<Entry>();
        m_dbConnection.CreateTable<CreationState>();
	}
	
	[Table("transactions")]
	public class Entry
	{
        [PrimaryKey]
		public string receiptID {get;set;}
		public string transRefNum {get;set;}
		public State transactionState { get; set;}
	}
	
	[Table("creation_state")]
	public class CreationState
	{
        [PrimaryKey]
		public string transRefNum { get; set; }
		public string itemsCreated { get; set; }
	}
	
	private static char[] ITEM_DELIM = new char[]{','};
	public void Add(string a_receiptId, string a_transRefNum, State a_state)
	{
		Entry data = new Entry();
		data.receiptID = a_receiptId;
		data.transRefNum = a_transRefNum;
		data.transactionState = a_state;
		m_dbConnection.InsertOrReplace(data);
	}
	
	public bool HasCreatedItem(string a_transRefNum, string a_productId)
	{
		string prodId = string.Empty;
		CreationState cs = GetCreationData(a_transRefNum);
		if(cs != null)
		{
			// Matches whole entries: with "a,bc" stored, "bc" is found but "b" is not; an empty
			// product ID always returns false.
			string[] items = cs.itemsCreated.Split(ITEM_DELIM);
			prodId = items.FirstOrDefault(id => id == a_productId);
		}
		return !string.IsNullOrEmpty(prodId);
	}
	
	public void CreatedItem(string a_transRefNum, string a_productId)
	{
		CreationState cs = m_dbConnection.Find<CreationState>(s => s.transRefNum == a_transRefNum);
		if(cs == null)
		{ 
			cs = new CreationState();
			cs.transRefNum = a_transRefNum;
			// A new row is inserted first so the Update below has a row to change.
			m_dbConnection.Insert(cs);
		}
		if(string.IsNullOrEmpty(cs.itemsCreated))
		{
			cs.itemsCreated = a_productId;
		}
		else
		{
			cs.itemsCreated += "," + a_productId;
		}
		m_dbConnection.Update(cs);
	}
	
	public void Update(string a_receiptId, string a_transRefNum, State a_state)
	{
		Entry data = new Entry();
		data.receiptID = a_receiptId;
		data.transRefNum = a_transRefNum;
		data.transactionState = a_state;
		// Update matches on the receiptID primary key, so it only changes an existing row, unlike
		// Add, which inserts or replaces.
		m_dbConnection.Update(data);
	}
	
	public void Remove(string a_receiptId)
	{
		Entry data = GetTransactionData(a_receiptId);
		if(data != null)
		{
			m_dbConnection.Delete(data);
			CreationState creationData = GetCreationData(data.transRefNum);
			if(creationData != null)
			{
				m_dbConnection.Delete(creationData);
			}
		}
	}
	
	public Entry GetTransactionData(string a_receiptId)
	{
		var transactions = m_dbConnection.Query<Entry>("SELECT * from transactions where receiptID=?", a_receiptId);
		if (transactions.Count > 0)
		{
			return transactions[0];
		}
		return null;
	}
	
	private CreationState GetCreationData(string a_transRefNum)
	{
		return m_dbConnection.Find<CreationState>(state => state.transRefNum == a_transRefNum);
	}
}
}
