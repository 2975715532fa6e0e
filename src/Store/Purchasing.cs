/*
 * Runs store purchases as transactions that step through the State values in order: service check,
 * native or in-game store purchase, server receipt verification, native finalization and item
 * creation. Purchase and the native pending-purchase callback choose a transaction kind from the
 * item's availability and currency, then add it to m_pendingTransactions. The singleton starts
 * only the head of that list, and each finished transaction hands its Response to its callback
 * before PurchaseFinished starts the next one. Real-money transactions record their progress in
 * TransactionReceiptDB, keyed by receipt token, so that a pending receipt can resume after its
 * last recorded step. While the network is fully reachable, a separate coroutine asks the server
 * for refunds every five minutes and reverses the purchases it lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Accounting;
using Ledger = Accounting.Ledger;
using Math = System.Math;
using Logger = Platform.Logging.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Analytics;
using Platform.Logging;
using UnityEngine;

namespace Store
{
    /// <summary>
    /// Static entry points forward to one singleton reached through Instance, which owns the
    /// transaction queue and the refund polling flags.
    /// </summary>
    public class Purchasing
    {
        /// <summary>
        /// The declaration order matters. ExecuteTransaction visits the values in numeric order,
        /// FinishState compares against Store and records "a_state - 1" as the last step that
        /// completed, and PendingTransaction skips every state up to a saved one. Completed is used
        /// only as the state of a successful final Response. No transaction builds a step for
        /// Completed or Offline, so the loop passes over both.
        /// </summary>
        public enum State
        {
            Validate,
            Store,
            ReceiptValidation,
            Finalize,
            Creation,
            Completed,
            Offline
        }

        /// <summary>
        /// Coarse outcome that EvaluatePurchase derives from a Response's state and code.
        /// </summary>
        public enum Result
        {
            Success,
            Pending,
            Canceled,
            Failed,
        }

        /// <summary>
        /// Result handed to purchase callbacks. Both constructors write ToString() through
        /// Catalog.LogStatus, so every Response created is also logged.
        /// </summary>
        public class Response
        {
            /// <summary>
            /// Resolves the item from the sku, so Item is null when the catalog has no such sku, as
            /// in the "Item does not exist" reply from Purchase.
            /// </summary>
            public Response(string a_sku, State a_state, int a_responseCode, string a_responseMessage = "")
            {
                Sku = a_sku;
                Item = Catalog.GetItem(a_sku);
                State = a_state;
                ResponseCode = a_responseCode;
                ResponseMessage = a_responseMessage;

                Catalog.LogStatus(ToString());
            }

            public Response(Item a_item, State a_state, int a_responseCode, string a_responseMessage = "")
            {
                // A null item gives an empty Sku instead of throwing.
                Sku = a_item == null ? string.Empty : a_item.sku;
                Item = a_item;
                State = a_state;
                ResponseCode = a_responseCode;
                ResponseMessage = a_responseMessage;

                Catalog.LogStatus(ToString());
            }

            public string Sku { get; private set; }
            public Item Item { get; private set; }
            public State State { get; private set; }
            public int ResponseCode { get; private set; }
            public string ResponseMessage { get; private set; }

            public override string ToString()
            {
                return "Response::ctor sku-" + Sku + " state-" + State + " resp-" + ResponseCode + " rmsg-" + ResponseMessage;
            }
        }

        /// <summary>
        /// Base for the three transaction kinds. A subclass chooses the step object for each State
        /// in GetState, reacts to each completed step in FinishState and cleans up in
        /// AllStatesFinished. This class drives the sequence, builds the Response and tells the
        /// singleton when it is done.
        /// </summary>
        private abstract class Transaction
        {
            public Transaction(Item a_itemToPurchase, Action<Response> a_callback)
            {
                Catalog.LogStatus(a_itemToPurchase == null, "Transaction::ctor item-" + (a_itemToPurchase != null ? a_itemToPurchase.title : "<null>"));

                m_itemToPurchase = a_itemToPurchase;
                // Each transaction gets a fresh GUID string.
                transId = Guid.NewGuid().ToString();
                Callback = a_callback;
            }

            public Response Result { get; protected set; }
            public Action<Response> Callback { get; private set; }

            /// <summary>
            /// Called by Purchasing only when this transaction is at the head of the queue, so only
            /// one transaction runs at a time.
            /// </summary>
            public void Start()
            {
                Catalog.LogStatus("Transaction::Start");

                // Runs the step loop as a coroutine, so this method returns before any step has
                // executed.
                Runnable.Run(ExecuteTransaction(), "StoreTransaction");
            }

            private IEnumerator ExecuteTransaction()
            {
                Catalog.LogStatus("Transaction::ExecuteTransaction");

                // Cleared so that a null Result after the loop means that no step failed.
                Result = null;

                // Enum.GetValues returns the values sorted by number, which here is declaration
                // order from Validate to Offline.
                foreach (State currentState in Enum.GetValues(typeof(State)))
                {
                    m_stateFn = GetState(currentState);

                    // A null step means this transaction kind skips the state, for example
                    // GameTransaction has no Validate step and RealTransaction has no
                    // ReceiptValidation step for a canceled receipt.
                    if (null == m_stateFn)
                    {
                        continue;
                    }

                    m_stateFn.Execute();

                    // Steps finish asynchronously, through callbacks or their own coroutines, so
                    // the loop yields until the step flags itself complete.
                    while (!m_stateFn.IsComplete)
                    {
                        yield return null;
                    }

                    // FinishState runs before the success check, so a debug override code can
                    // decide whether the step counts as a failure, and subclasses record progress
                    // for failing steps as well as successful ones.
                    FinishState(currentState);

                    m_successful = m_stateFn.IsSuccessful;

                    // The first failing step ends the loop, and its state and code become the
                    // Response. A store step that fails with code 3, for example, gives
                    // State.Store with code 3, which EvaluatePurchase reports as Canceled.
                    if (!m_stateFn.IsSuccessful)
                    {
                        Result = new Response(m_itemToPurchase, currentState, m_stateFn.ResponseCode, m_stateFn.ResponseMessage);
                        break;
                    }
                }

                // call the item finished method
                AllStatesFinished();

                // Still null only when every step succeeded or was skipped, so the Response
                // becomes Completed with code 0, which EvaluatePurchase maps to Success.
                if (null == Result)
                {
                    Result = new Response(m_itemToPurchase, State.Completed, 0, string.Empty);
                }

                // The callback is optional. Pending transactions pass the static pendingCallback,
                // which may have no subscribers.
                if (null != Callback)
                {
                    Callback(Result);
                }

                // Must come last. PurchaseFinished removes the queue head and starts the next
                // transaction, so this callback sees its result before any other transaction
                // begins.
                Instance.PurchaseFinished(this);
            }

            /// <summary>
            /// GetState may return null to skip a state. FinishState runs only for states that
            /// produced a step, and AllStatesFinished runs once after the loop, whatever the
            /// outcome.
            /// </summary>
            protected abstract ITransactionState GetState(State a_state);
            protected abstract void FinishState(State a_state);
            protected abstract void AllStatesFinished();

            protected Item m_itemToPurchase;
            /// <summary>
            /// Holds the step currently running, or the last one run, so that FinishState can read
            /// its results.
            /// </summary>
            protected ITransactionState m_stateFn;
            protected string transId = string.Empty;
            protected bool m_successful;
        }

        /// <summary>
        /// Real-money purchase: service check, native store purchase, server verification, native
        /// finalization and item creation, with progress saved per receipt token.
        /// </summary>
        private class RealTransaction : Transaction
        {
            public RealTransaction(Item a_itemToPurchase, Action<Response> a_callback) : base(a_itemToPurchase, a_callback)
            {
            }

            /// <summary>
            /// Builds a new step object on each call, so no step state carries over between states
            /// or transactions.
            /// </summary>
            protected override ITransactionState GetState(State a_state)
            {
                Catalog.LogStatus("RealTransaction::GetState state-" + a_state);

                ITransactionState state = null;
                switch(a_state)
                {
                    case State.Validate:
                        state = new CheckServiceState();
                        break;

                    case State.Store:
                        state = new AppStoreState(m_itemToPurchase);
                        break;

                    case State.ReceiptValidation:
                        // This state is reached only after a successful store step, whose receipt
                        // FinishState saved in m_receipt. A canceled receipt skips verification
                        // and creation but still goes through Finalize, so the native purchase is
                        // still finalized.
                        if (!m_receipt.IsCanceled)
                        {
                            state = new VerifyReceiptState(m_receipt);
                        }
                        break;

                    case State.Finalize:
                        state = new FinalizeAppStoreState(m_receipt, m_transRefNumber);
                        break;

                    case State.Creation:
                        if (!m_receipt.IsCanceled)
                        {
                            state = new CreateItemsState(m_itemToPurchase, m_transRefNumber);
                        }
                        break;
                }

                return state;
            }

            protected override void FinishState(State a_state)
            {
                Catalog.LogStatus("RealTransaction::FinishState state-" + a_state);

                // Debug hook. When the static m_overrideState equals this state's number, the
                // step's code is replaced with m_overrideResult before the loop checks success.
                // The default of -1 matches no state.
                if (m_overrideState == (int)a_state && m_stateFn != null)
                {
                    m_stateFn.ResponseCode = m_overrideResult;
                }

                // The store step is the first point at which a receipt exists, so the DB row is
                // created here with an empty reference number and the Store state.
                if (State.Store == a_state)
                {
                    AppStoreState justFinished = m_stateFn as AppStoreState;
                    if (null != justFinished && justFinished.IsSuccessful)
                    {
                        m_receipt = justFinished.Receipt;

                        Singleton<TransactionReceiptDB>.Instance().Add(m_receipt.ReceiptToken, string.Empty, a_state);
                    }
                }
                else if (State.ReceiptValidation == a_state)
                {
                    VerifyReceiptState receiptValidationState = m_stateFn as VerifyReceiptState;
                    // The server's transaction reference number feeds the Finalize and Creation
                    // steps and every later DB update.
                    m_transRefNumber = receiptValidationState.TrasactionRefNumber;
                }

                // From ReceiptValidation on, each finished step rewrites the row. If Finalize
                // fails, for example, the row records ReceiptValidation, the last step that
                // completed, so a resumed PendingTransaction would run Finalize again.
                if (a_state > State.Store)
                {
                    // Stepping back by one relies on the State values being consecutive numbers in
                    // step order.
                    State lastSuccessState = a_state;
                    if (!m_stateFn.IsSuccessful)
                    {
                        //Since this one failed we need to update the db to the last state that executed
                        lastSuccessState = (State)((int)a_state - 1);
                    }

                    Singleton<TransactionReceiptDB>.Instance().Update(m_receipt.ReceiptToken, m_transRefNumber, lastSuccessState);
                }
            }

            /// <summary>
            /// Deletes the receipt's DB row once the loop ends, whatever the outcome. m_receipt is
            /// still null when the store step never succeeded, so there is then nothing to remove.
            /// </summary>
            protected override void AllStatesFinished()
            {
                if (null != m_receipt)
                {
                    Singleton<TransactionReceiptDB>.Instance().Remove(m_receipt.ReceiptToken);
                }
            }

            private IReceipt m_receipt;
            private string m_transRefNumber;
        }

        /// <summary>
        /// Resumes a purchase from a receipt the native store already holds, either from its
        /// pending list or from an item's pendingReceipt. It never runs a native store purchase.
        /// </summary>
        private class PendingTransaction : Transaction
        {
            /// <summary>
            /// Saved progress for this receipt token, if any, supplies the reference number, so
            /// Finalize and Creation have one even when ReceiptValidation is skipped.
            /// </summary>
            public PendingTransaction(Item a_itemToPurchase, IReceipt a_receipt, Action<Response> a_callback) : base(a_itemToPurchase, a_callback)
            {
                m_receipt = a_receipt;
                m_transactionData = Singleton<TransactionReceiptDB>.Instance().GetTransactionData(a_receipt.ReceiptToken);
                if (null != m_transactionData)
                {
                    m_transRefNumber = m_transactionData.transRefNum;
                }

                // The catalog price and currency are stamped onto the receipt because the
                // verification and fulfillment forms send them.
                m_receipt.Price = a_itemToPurchase.sale;
                m_receipt.CurrencyCode = a_itemToPurchase.currencyType;
            }

            /// <summary>
            /// Exposed so that HandlePendingPurchases can compare receipt tokens and avoid queuing
            /// the same receipt twice.
            /// </summary>
            public IReceipt Receipt
            {
                get { return m_receipt; }
            }

            protected override ITransactionState GetState(State a_state)
            {
                Catalog.LogStatus("PendingTransaction::GetState state-" + a_state);

                ITransactionState state = null;
                // Validate always runs. Any other state runs only when there is no saved row or it
                // comes after the saved state. With a saved state of ReceiptValidation, for
                // example, Validate, Finalize and Creation run. There is no Store case, so the
                // store step is always skipped.
                if (State.Validate == a_state || m_transactionData == null || a_state > m_transactionData.transactionState)
                {
                    switch(a_state)
                    {
                        case State.Validate:
                            state = new CheckServiceState();
                            break;

                        case State.ReceiptValidation:
                            if (!m_receipt.IsCanceled)
                            {
                                // The pending variant may first ask the user to accept the
                                // purchase before verifying it with the server.
                                state = new VerifyPendingReceiptState(m_receipt, m_transRefNumber);
                            }
                            break;

                        case State.Finalize:
                            state = new FinalizeAppStoreState(m_receipt, m_transRefNumber);
                            break;

                        case State.Creation:
                            if (!m_receipt.IsCanceled)
                            {
                                state = new CreateItemsState(m_itemToPurchase, m_transRefNumber);
                            }
                            break;
                    }
                }

                return state;
            }

            protected override void FinishState(State a_state)
            {
                Catalog.LogStatus("PendingTransaction::FinishState state-" + a_state);

                // Same debug override rule as RealTransaction.
                if (m_overrideState == (int)a_state && m_stateFn != null)
                {
                    m_stateFn.ResponseCode = m_overrideResult;
                }

                if (State.ReceiptValidation == a_state)
                {
                    // The cast succeeds for VerifyPendingReceiptState because it derives from
                    // VerifyReceiptState.
                    VerifyReceiptState receiptValidationState = m_stateFn as VerifyReceiptState;
                    m_transRefNumber = receiptValidationState.TrasactionRefNumber;
                }

                // Same progress rule as RealTransaction. Here m_receipt always comes from the
                // constructor, so the row is keyed by the original receipt token.
                if (a_state > State.Store)
                {
                    State lastSuccessState = a_state;
                    if (!m_stateFn.IsSuccessful)
                    {
                        //Since this one failed we need to update the db to the last state that executed
                        lastSuccessState = (State)((int)a_state - 1);
                    }

                    Singleton<TransactionReceiptDB>.Instance().Update(m_receipt.ReceiptToken, m_transRefNumber, lastSuccessState);
                }
            }

            /// <summary>
            /// Removes the row once the loop ends, so saved progress outlives only a transaction
            /// that never reaches this point.
            /// </summary>
            protected override void AllStatesFinished()
            {
                if (null != m_receipt)
                {
                    Singleton<TransactionReceiptDB>.Instance().Remove(m_receipt.ReceiptToken);
                }
            }

            private IReceipt m_receipt;
            private string m_transRefNumber;
            private TransactionReceiptDB.Entry m_transactionData;
        }

        /// <summary>
        /// In-game currency purchase: no service check, no receipt and no DB rows. The store step
        /// checks the balance, and the creation step charges the currency and grants the items.
        /// </summary>
        private class GameTransaction : Transaction
        {
            public GameTransaction(Item a_itemToPurchase, Action<Response> a_callback) : base(a_itemToPurchase, a_callback)
            {
            }

            protected override ITransactionState GetState(State a_state)
            {
                Catalog.LogStatus("GameTransaction::GetState state-" + a_state);

                ITransactionState state = null;
                switch(a_state)
                {
                    case State.Validate:
                        break;

                    case State.Store:
                        state = new GameStoreState(m_itemToPurchase);
                        break;

                    case State.Creation:
                        // With an empty reference number, CreateItemsState makes a fresh ledger
                        // reference and skips the already-created checks.
                        state = new CreateItemsState(m_itemToPurchase, string.Empty);
                        break;
                }

                return state;
            }

            protected override void FinishState(State a_state)
            {
                Catalog.LogStatus("GameTransaction::FinishState state-" + a_state);

                // Same debug override rule as the other transaction kinds.
                if (m_overrideState == (int)a_state && m_stateFn != null)
                {
                    m_stateFn.ResponseCode = m_overrideResult;
                }
            }

            /// <summary>
            /// Runs after the loop, whatever the outcome. A limited offer loses one remaining
            /// purchase and a catalog save is requested. A count of 0 is left alone, so it never
            /// goes negative.
            /// </summary>
            protected override void AllStatesFinished()
            {
                if (null != m_itemToPurchase)
                {
                    if (m_itemToPurchase.offer && m_itemToPurchase.purchasable > 0)
                    {
                        m_itemToPurchase.purchasable -= 1;
                        Catalog.RequestSave();
                    }
                }
            }
        }

        /// <summary>
        /// Checks that the store service answers before anything is charged.
        /// </summary>
        private class CheckServiceState : ITransactionState
        {
            public bool IsComplete { get { return m_isComplete; } }
            /// <summary>
            /// Success means the ping reported exactly 0. The code stays Invalid until the ping
            /// finishes.
            /// </summary>
            public bool IsSuccessful { get { return m_result == 0; } }

            public int ResponseCode
            {
                get { return m_result; }
                set { m_result = value; }
            }

            public string ResponseMessage { get { return m_responseMessage; } }

            public void Execute()
            {
                Logger.LogStatus("TransactionStates", "Execute CheckServiceState");

                m_isComplete = false;
                m_result = (int)StoreQueryResponse.Invalid;

                // The ping runs in its own coroutine. The transaction's loop only watches
                // IsComplete.
                Runnable.Run(PingService(), "StoreTransactionCheckService");
            }

            private IEnumerator PingService()
            {
                Logger.LogStatus("TransactionStates", "Pinging service");

                PingService ping = new PingService();
                ping.Ping();
                while (!ping.IsDone)
                {
                    yield return null;
                }

                // There is no yield between setting the flag and filling the code and message, so
                // the polling loop never sees a completed step that still has the old code.
                m_isComplete = true;
                m_result = ping.Result;
                m_responseMessage = ping.ResultMsg;
            }

            private bool m_isComplete;
            private int m_result = (int)StoreQueryResponse.Invalid;
            private string m_responseMessage;
        }

        /// <summary>
        /// Asks the native store to buy the item and keeps the receipt it returns for the later
        /// steps.
        /// </summary>
        private class AppStoreState : ITransactionState
        {
            public AppStoreState(Item a_purchaseItem)
            {
                m_purchaseItem = a_purchaseItem;
            }

            public bool IsComplete { get { return m_isComplete; } }
            public bool IsSuccessful { get { return m_result == (int)StoreQueryResponse.Success; } }

            public int ResponseCode
            {
                get { return m_result; }
                set { m_result = value; }
            }

            public string ResponseMessage { get { return m_resultMsg; } }
            public IReceipt Receipt { get; private set; }

            public void Execute()
            {
                Logger.LogStatus("TransactionStates", "Execute AppStoreState");

                m_isComplete = false;
                m_result = (int)StoreQueryResponse.Invalid;
                // A cleared receipt means FinishState saves nothing unless the native callback
                // supplies a new one.
                this.Receipt = null;

                // Start event keyed by sku. FinalizeAppStoreState logs the matching end event.
                Singleton<Analytics>.Instance().LogEvent("NATIVESTOREPURCHASESTART", m_purchaseItem.sku);

                // The step completes only when the native store calls PurchaseComplete. Until then
                // the transaction keeps yielding.
                NativeStore.InitiatePurchase(m_purchaseItem.sku, m_purchaseItem.type.ToString(), PurchaseComplete);
            }

            private void PurchaseComplete(int a_response, IReceipt a_receipt)
            {
                Logger.LogStatus("TransactionStates", "PurchaseComplete AppStoreState: result = " + a_response);

                m_result = a_response;

                // The receipt may be null, for example when the purchase fails. Otherwise the
                // catalog price and currency are stamped on it for the verification and
                // fulfillment forms.
                if (a_receipt != null)
                {
                    a_receipt.Price = m_purchaseItem.sale;
                    a_receipt.CurrencyCode = m_purchaseItem.currencyType;
                }

                this.Receipt = a_receipt;
                m_isComplete = true;
            }

            private bool m_isComplete;
            private Item m_purchaseItem;
            private int m_result = (int)StoreQueryResponse.Invalid;
            private string m_resultMsg = string.Empty;
        }

        /// <summary>
        /// Checks in-game affordability without touching the balance.
        /// </summary>
        private class GameStoreState : ITransactionState
        {
            public GameStoreState(Item a_purchaseItem)
            {
                m_purchaseItem = a_purchaseItem;
            }

            public bool IsComplete { get { return m_isComplete; } }
            public bool IsSuccessful { get { return m_result == (int)StoreQueryResponse.Success; } }

            public int ResponseCode
            {
                get { return m_result; }
                set { m_result = value; }
            }

            public string ResponseMessage { get { return m_resultMsg; } }

            /// <summary>
            /// Completes inside Execute, so the loop's first IsComplete check already passes. With
            /// a balance of 50 and a sale price of 60, for example, the code becomes 1 and the
            /// transaction stops at Store. A currency type that Exchange cannot resolve also fails.
            /// The charge itself happens later in CreateItemsState.
            /// </summary>
            public void Execute()
            {
                Logger.LogStatus("TransactionStates", "Execute GameStoreState");

                m_isComplete = false;
                m_result = (int)StoreQueryResponse.Success;

                Currency costCurrency = Exchange.GetCurrency(m_purchaseItem.currencyType);
                if (null != costCurrency && costCurrency.Balance >= m_purchaseItem.sale)
                {
                    m_result = (int)StoreQueryResponse.Success;
                }
                else
                {
                    m_result = 1;
                }

                m_isComplete = true;
            }

            private bool m_isComplete;
            private Item m_purchaseItem;
            private int m_result = (int)StoreQueryResponse.Invalid;
            private string m_resultMsg = string.Empty;
        }

        /// <summary>
        /// Sends the receipt to the store server and keeps the transaction reference number the
        /// server returns.
        /// </summary>
        private class VerifyReceiptState : ITransactionState
        {
            public VerifyReceiptState(IReceipt a_receipt, string a_transRefNumber = "")
            {
                m_receipt = a_receipt;
                m_transactionReferenceNumber = a_transRefNumber;
            }
            
            public bool IsComplete { get { return m_isComplete; } }
            public bool IsSuccessful { get { return m_result == (int)StoreQueryResponse.Success; } }

            public int ResponseCode
            {
                get { return m_result; }
                set { m_result = value; }
            }

            public string ResponseMessage { get { return m_resultMsg; } }
            /// <summary>
            /// Returns the constructor's value until a successful server reply replaces it with
            /// "transRefNum".
            /// </summary>
            public string TrasactionRefNumber { get { return m_transactionReferenceNumber; } }

            public void Execute()
            {
                Logger.LogStatus("TransactionStates", "Execute VerifyReceiptState");

                m_isComplete = false;
                m_result = (int)StoreQueryResponse.Invalid;

                Runnable.Run(VerifyReceipt(), "StoreTransactionVerifyReceipt");
            }

            /// <summary>
            /// Posts cid, price, currency code and ignoreSupportId, plus whatever fields the
            /// receipt adds itself, to the "verifyPurchase2" endpoint. When the request succeeds,
            /// the JSON "status" becomes the code. A success status stores "transRefNum", and any
            /// other status stores "statusMessage". A failed request or a null receipt leaves the
            /// code at Invalid, which fails the step.
            /// </summary>
            protected virtual IEnumerator VerifyReceipt()
            {
                Logger.LogStatus("TransactionStates", "Validate Receipt...");

                if (m_receipt != null)
                {
                    string webStoreURL = ClientConfig.Instance().Get<string>("StoreURL", null);
                    WWWForm verifyForm = new WWWForm();
                    string sCid = LoginIDs.CID;
                    verifyForm.AddField("cid", sCid);
                    verifyForm.AddField("price", m_receipt.Price.ToString());
                    verifyForm.AddField("currencyCode", m_receipt.CurrencyCode);
                    // Stays false unless VerifyPendingReceiptState sets it after the user accepts
                    // a pending purchase.
                    verifyForm.AddField("ignoreSupportId", m_ignoreSupportId.ToJavaBool());

                    // The receipt adds its own store-specific fields to the same form.
                    m_receipt.PopulateFormData(verifyForm);

                    OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(webStoreURL + "verifyPurchase2", sCid, verifyForm, -1f);

                    while (!request.isDone)
                    {
                        yield return null;
                    }

                    if (OBMELIO.Status.Success == request.Status)
                    {
                        JObject requestResponse = JObject.Parse(request.text);
                        if (null != requestResponse)
                        {
                            m_result = requestResponse.Value<int>("status");
                            if (m_result == (int)StoreQueryResponse.Success)
                            {
                                m_transactionReferenceNumber = requestResponse.Value<string>("transRefNum");
                            }
                            else
                            {
                                m_resultMsg = requestResponse.Value<string>("statusMessage");
                                Logger.LogStatus("TransactionStates", m_resultMsg);
                            }
                        }
                        else
                        {
                            m_result = 1;
                            m_resultMsg = "Failed to parse response (" + request.text + ")";
                            Logger.LogStatus("TransactionStates", m_resultMsg);
                        }
                    }
                    else
                    {
                        // The code is still Invalid here, so the step fails with the Invalid code
                        // and an empty message.
                        Logger.LogStatus("TransactionStates", "Request failed with status " + request.Status);
                    }
                }
                else
                {
                    Logger.LogStatus("TransactionStates", "Receipt is NULL!");
                }

                // Single completion point for every branch, so the step always ends even when the
                // request fails.
                m_isComplete = true;
            }

            protected bool m_isComplete;
            protected bool m_ignoreSupportId;
            protected IReceipt m_receipt;
            protected int m_result = (int)StoreQueryResponse.Invalid;
            protected string m_transactionReferenceNumber = string.Empty;
            protected string m_resultMsg = string.Empty;
        }

        /// <summary>
        /// Verification for resumed receipts. It can first ask the user, through the PendingPrompt
        /// event, whether to accept the purchase.
        /// </summary>
        private class VerifyPendingReceiptState : VerifyReceiptState
        {
            public VerifyPendingReceiptState(IReceipt a_receipt, string a_transRefNumber = "") : base(a_receipt, a_transRefNumber)
            {
            }

            /// <summary>
            /// When the receipt asks for acceptance and a PendingPrompt handler returns true for a
            /// known item, the step waits for PendingPromptResponse to finish it. With no handler,
            /// a false return or an unknown sku, it completes at once with the Pending code, which
            /// stops the transaction at ReceiptValidation.
            /// </summary>
            protected override IEnumerator VerifyReceipt()
            {
                if(m_receipt.PromptToAcceptPending())
                {
                    Item purchaseItem = Catalog.GetItem(m_receipt.Sku);
                    bool autoComplete = true;
                    if (purchaseItem != null)
                    {
                        // When several handlers are registered, invoking the multicast delegate
                        // returns the last handler's value, and every handler receives the same
                        // response callback.
                        if (pendingPrompt != null && pendingPrompt(purchaseItem, PendingPromptResponse))
                        {
                            autoComplete = false;
                        }
                    }

                    if (autoComplete)
                    {
                        m_result = (int)StoreQueryResponse.Pending;
                        m_isComplete = true;
                    }
                }
                else
                {
                    // Receipts that need no acceptance go straight to normal server verification.
                    yield return Runnable.Run(base.VerifyReceipt(), "StoreTransactionVerifyReceiptPending");
                }
            }

            /// <summary>
            /// Passed to prompt handlers. Declining completes the step with code 1. Accepting
            /// creates the receipt's DB row and then runs server verification with ignoreSupportId
            /// set.
            /// </summary>
            public void PendingPromptResponse(bool a_accept)
            {
                if (!a_accept)
                {
                    m_result = 1;
                    m_isComplete = true;
                }
                else
                {
                    // Without this row, the Update calls in FinishState would have no entry to
                    // write progress to for this receipt.
                    Singleton<TransactionReceiptDB>.Instance().Add(m_receipt.ReceiptToken, string.Empty, Purchasing.State.Store);
                    m_ignoreSupportId = true;
                    Runnable.Run(base.VerifyReceipt(), "StoreTransactionVerifyReceiptPendingAccept");
                }
            }
        }

        /// <summary>
        /// Charges the paid currency and creates each product of the item through its Creator,
        /// spreading the item's price across the products.
        /// </summary>
        private class CreateItemsState : ITransactionState
        {
            public CreateItemsState(Item a_item, string a_transRefNum)
            {
                m_purchasedItem = a_item;
                m_transactionRefNumber = a_transRefNum;
            }

            public bool IsComplete { get { return m_isComplete; } }
            /// <summary>
            /// Success here means any code at or above StoreQueryResponse.Success. A missing
            /// creator sets -1 to mark the step as failed.
            /// </summary>
            public bool IsSuccessful { get { return m_result >= (int)StoreQueryResponse.Success; } }

            public int ResponseCode
            {
                get { return m_result; }
                set { m_result = value; }
            }

            public string ResponseMessage { get { return m_resultMsg; } }

            public void Execute()
            {
                Logger.LogStatus("TransactionStates", "Execute CreateItemsState");

                m_isComplete = false;
                m_result = (int)StoreQueryResponse.Invalid;

                // Work is spread over frames, one product per yield, so completion is reported
                // only at the end of CreateItems.
                Runnable.Run(CreateItems(), "StoreTransactionCreateItems");
            }

            private IEnumerator CreateItems()
            {
                m_result = (int)StoreQueryResponse.Success;

                //first get total product cost
                decimal productTotal = new decimal(0);
                // The sum of the product prices is the weight that the sale price is split by.
                foreach(Product product in m_purchasedItem.products)
                {
                    productTotal += product.price;
                }

                // When the prices add up to zero or less, each product gets a weight of 1, so the
                // price is split evenly by count.
                bool evenlyDistributed = productTotal <= 0;
                if(evenlyDistributed)
                {
                    productTotal = m_purchasedItem.products.Count;	//treat the valid products as having an equal price of 1
                }

                string transactionRefForAccounting = m_transactionRefNumber;
                // Game transactions have no server reference number, so a new ledger reference
                // ties together this purchase's currency and creation records.
                if (string.IsNullOrEmpty(transactionRefForAccounting))
                {
                    transactionRefForAccounting = Ledger.CreateNewTransactionRefNum();
                }

                decimal costToAttribute = m_purchasedItem.sale;
                Currency paidCurrency = Exchange.GetCurrency(m_purchasedItem.currencyType);
                // Real tender is rounded to 2 decimals, anything else to whole units.
                int decimalPlaces = (paidCurrency.Type == Currency.TenderType.Real) ? 2 : 0;
                foreach(Product product in m_purchasedItem.products)
                {
                    Logger.LogStatus("TransactionStates", "Creating " + product.itemId + " CreateItemsState");

                    // Each product takes its share of the cost still unattributed, measured
                    // against the weight still remaining, so the last product absorbs any rounding
                    // difference. With a sale of 10.00 and prices 3 and 1, for example, the first
                    // gets 10.00 × 3/4 = 7.50, which leaves 2.50 and a weight of 1, and the second
                    // gets 2.50 × 1/1 = 2.50.
                    decimal productPrice = evenlyDistributed ? 1 : product.price;
                    decimal itemCostRatio = productPrice / productTotal;
                    decimal perItemCost = Math.Round(costToAttribute * itemCostRatio, decimalPlaces);
                    costToAttribute -= perItemCost;
                    productTotal -= productPrice;

                    Logger.LogStatus("TransactionStates", "This item cost " + perItemCost + " out of the total cost of " + m_purchasedItem.sale);

                    Creator storeCreator = Manager.ItemFactory.GetCreator<Creator>(product.itemId);
                    if (storeCreator != null)
                    {
                        // With a reference number, the DB remembers which products were already
                        // created, so re-running Creation for a resumed receipt neither charges
                        // nor creates a product twice.
                        if (string.IsNullOrEmpty(m_transactionRefNumber) || !Singleton<TransactionReceiptDB>.Instance().HasCreatedItem(m_transactionRefNumber, product.itemId))
                        {
                            Logger.LogStatus("TransactionStates", "Subtract " + perItemCost + " from " + paidCurrency.ID);

                            PurchaseInfo purchaseInfo = new PurchaseInfo(Ledger.Reason.Purchase);
                            purchaseInfo.itemType = storeCreator.ItemType;
                            purchaseInfo.quantity = product.quantity;
                            purchaseInfo.templateId = storeCreator.ID;
                            purchaseInfo.transactionReferenceNumber = transactionRefForAccounting;
                            // The currency is charged before the items are created, and the charge
                            // records item type, quantity, template and reference number for the
                            // ledger.
                            paidCurrency.Subtract(perItemCost, purchaseInfo);

                            Creator.StoreCreateParams storeParams = new Creator.StoreCreateParams(product.quantity, transactionRefForAccounting, Ledger.Reason.Purchase);
                            storeCreator.Create(storeParams);

                            if (!string.IsNullOrEmpty(m_transactionRefNumber))
                            {
                                // Marked only after creation, so a product whose creation did not
                                // happen here is retried on a later run.
                                Singleton<TransactionReceiptDB>.Instance().CreatedItem(m_transactionRefNumber, product.itemId);
                            }
                        }
                        else
                        {
                            Logger.LogStatus("TransactionStates", "Already Created " + product.itemId);
                        }
                    }
                    else
                    {
                        // The missing product's share has already been deducted from
                        // costToAttribute, so it is not charged to the other products. The
                        // messages accumulate, for example "No Creator for a, b".
                        m_result = -1;
                        if (!m_resultMsg.Contains("No Creator for "))
                        {
                            m_resultMsg += "No Creator for ";
                        }
                        else
                        {
                            m_resultMsg += ", ";
                        }
                        m_resultMsg += product.itemId;
                    }

                    // Yields once per product, so large bundles spread their work over several
                    // frames.
                    yield return null;
                }

                if (!IsSuccessful)
                {
                    Logger.LogStatus("TransactionStates", "Creation Failed: " + m_resultMsg);
                }

                m_isComplete = true;
            }

            private bool m_isComplete;
            private Item m_purchasedItem;
            private string m_transactionRefNumber;
            private int m_result = (int)StoreQueryResponse.Invalid;
            private string m_resultMsg = string.Empty;
        }

        /// <summary>
        /// Finalizes the native store purchase, resets the item's pending state and reports
        /// fulfillment to the store server.
        /// </summary>
        private class FinalizeAppStoreState : ITransactionState
        {
            public FinalizeAppStoreState(IReceipt a_receipt, string a_transRefNum)
            {
                m_receipt = a_receipt;
                m_transactionReferenceNumber = a_transRefNum;
            }

            public bool IsComplete { get { return m_isComplete; } }
            public bool IsSuccessful { get { return m_result == (int)StoreQueryResponse.Success; } }

            public int ResponseCode
            {
                get { return m_result; }
                set { m_result = value; }
            }

            public string ResponseMessage { get { return m_resultMsg; } }

            public void Execute()
            {
                Logger.LogStatus("TransactionStates", "Execute FinalizeAppStoreState");

                m_isComplete = false;
                m_result = (int)StoreQueryResponse.Invalid;

                Runnable.Run(FulfillOrder(), "FulfillOrder");
            }

            /// <summary>
            /// The step's code and completion come from OrderFilled, the native callback, while
            /// this coroutine sends the server fulfillment request alongside it. The server reply
            /// only fills ResponseMessage.
            /// </summary>
            private IEnumerator FulfillOrder()
            {
                Logger.LogStatus("TransactionStates", "Fulfill Receipt...");

                if (m_receipt != null)
                {
                    // Finalization is requested first, so the native callback can arrive while the
                    // fulfillment request is still running.
                    NativeStore.FinalizePurchase(m_receipt.ReceiptToken, OrderFilled);

                    Item purchasedItem = Catalog.GetItem(m_receipt.Sku);
                    if (purchasedItem != null)
                    {
                        // The item leaves the pending state, and a limited offer loses one
                        // remaining purchase, before the server hears about the order.
                        if (purchasedItem.offer && purchasedItem.purchasable > 0)
                        {
                            purchasedItem.purchasable -= 1;
                        }

                        purchasedItem.availability = Item.Availability.Available;
                        purchasedItem.pendingReceipt = null;
                    }

                    // Canceled receipts are finalized natively but never reported as fulfilled.
                    if (!m_receipt.IsCanceled)
                    {
                        string webStoreURL = ClientConfig.Instance().Get<string>("StoreURL", null);
                        WWWForm fulfillForm = new WWWForm();
                        string sCid = LoginIDs.CID;
                        fulfillForm.AddField("cid", sCid);
                        fulfillForm.AddField("price", m_receipt.Price.ToString());
                        fulfillForm.AddField("currencyCode", m_receipt.CurrencyCode);
                        // Sends the reference number from verification or from saved progress,
                        // which is empty when neither supplied one.
                        fulfillForm.AddField("transRefNum", m_transactionReferenceNumber);

                        if (purchasedItem != null && !string.IsNullOrEmpty(purchasedItem.publicRelId))
                        {
                            Logger.LogStatus("TransactionStates", String.Format("setting publicRelId = {0} for sku {1}", purchasedItem.publicRelId, m_receipt.Sku));
                            fulfillForm.AddField("publicRelId", purchasedItem.publicRelId);
                        }
                        else if (purchasedItem == null)
                        {
                            Logger.LogStatus("TransactionStates", "purchasedItem is null, unable to set publicRelId");
                        }
                        else
                        {
                            Logger.LogStatus("TransactionStates", "publicRelId for sku " + m_receipt.Sku + " is null or empty");
                        }

                        m_receipt.PopulateFormData(fulfillForm);

                        OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(webStoreURL + "fulfillOrderV2", sCid, fulfillForm, -1f);

                        while (!request.isDone)
                        {
                            yield return null;
                        }

                        if (OBMELIO.Status.Success == request.Status)
                        {
                            JObject requestResponse = JObject.Parse(request.text);
                            if (null != requestResponse)
                            {
                                int status = requestResponse.Value<int>("status");
                                // A nonzero server status stores its message but does not change
                                // the code, which only OrderFilled sets.
                                if (status != 0)
                                {
                                    m_resultMsg = requestResponse.Value<string>("statusMessage");
                                }
                            }
                            else
                            {
                                m_resultMsg = "FulfillOrder - Failed to parse response (" + request.text + ")";
                            }
                        }
                    }
                }
                else
                {
                    // A null receipt fails the step immediately and still logs the end event, with
                    // an empty sku.
                    m_result = -1;
                    m_resultMsg = "NULL Receipt";
                    m_isComplete = true;

                    Singleton<Analytics>.Instance().LogEvent("NATIVESTOREPURCHASEEND", string.Empty, ResponseCode, ResponseMessage);
                }
            }

            /// <summary>
            /// Native finalization callback. A canceled receipt always gives code 1, whatever the
            /// native result, so a canceled purchase stops the transaction before Creation.
            /// </summary>
            private void OrderFilled(int a_response)
            {
                Logger.LogStatus("TransactionStates", "OrderFilled FinalizeAppStoreState");

                if (m_receipt.IsCanceled)
                {
                    m_result = 1;
                }
                else
                {
                    m_result = a_response;
                }
                m_isComplete = true;

                Singleton<Analytics>.Instance().LogEvent("NATIVESTOREPURCHASEEND", m_receipt.Sku, ResponseCode, ResponseMessage);
            }

            private bool m_isComplete;
            private IReceipt m_receipt;
            private int m_result = (int)StoreQueryResponse.Invalid;
            private string m_resultMsg = string.Empty;
            private string m_transactionReferenceNumber = string.Empty;
        }

        /// <summary>
        /// Debug overrides read by every FinishState. Setting m_overrideState to a State's number
        /// forces m_overrideResult as that step's code. The -1 defaults disable the override.
        /// </summary>
        public static int m_overrideState = -1;
        public static int m_overrideResult = -1;

        /// <summary>
        /// Receives the Response of every transaction queued from the native pending-purchase list.
        /// </summary>
        public static event Action<Response> PendingCallback
        {
            add { pendingCallback += value; }
            remove {pendingCallback -= value;}
        }
        
        /// <summary>
        /// Handlers that return true promise to answer through the supplied callback. Otherwise the
        /// pending purchase is left pending.
        /// </summary>
        public static event OnPendingPrompt PendingPrompt
        {
            add { pendingPrompt += value; }
            remove { pendingPrompt -= value; }
        }

        /// <summary>
        /// Raised once for each refunded product that was actually reversed.
        /// </summary>
        public static event Action<Product> RefundEvent
        {
            add { refundCallback += value; }
            remove { refundCallback -= value; }
        }

        /// <summary>
        /// Return true when the user will be asked and the callback will be invoked with the
        /// answer.
        /// </summary>
        public delegate bool OnPendingPrompt(Item purchasedItem, Action<bool> callback);

        /// <summary>
        /// Every static entry point goes through this singleton, so all of them share one queue.
        /// </summary>
        private static Purchasing Instance { get { return Singleton<Purchasing>.Instance(); } }

        /// <summary>
        /// Steps StartInternal by hand and forwards each yielded value, so the caller can run it
        /// inside its own coroutine.
        /// </summary>
        public static IEnumerator Start()
        {
            IEnumerator e = Instance.StartInternal();

            while (e.MoveNext())
            {
                yield return e.Current;
            }
        }

        /// <summary>
        /// Unsubscribes from network changes and destroys the singleton instance. A refund loop
        /// already running ends after its current wait, once the network flag is cleared.
        /// </summary>
        public static void Stop()
        {
            Instance.StopInternal();
        }

        /// <summary>
        /// An unknown sku never reaches the queue. The callback gets State.Validate with code 1,
        /// which EvaluatePurchase reports as Failed.
        /// </summary>
        public static void Purchase(string a_sku, Action<Response> a_callback)
        {
            Catalog.LogStatus("Purchasing::Purchase");

            Item purchasedItem = Catalog.GetItem(a_sku);

            if (null != purchasedItem)
            {
                Instance.StartPurchase(purchasedItem, a_callback);
            }
            else if (null != a_callback)
            {
                a_callback(new Response(a_sku, State.Validate, 1, "Item does not exist"));
            }
        }

        /// <summary>
        /// Counts the queued real-money transactions, including the running one, which stays at the
        /// head until PurchaseFinished removes it.
        /// </summary>
        public static int RealTransactionCount()
        {
            return Instance.m_pendingTransactions.OfType<RealTransaction>().Count();
        }

        /// <summary>
        /// Asks the native store for pending receipts. Each one arrives through
        /// HandlePendingPurchases.
        /// </summary>
        public static void GetPendingPurchases()
        {
            Catalog.LogStatus("Purchasing::GetPendingPurchases");	

            Instance.StartPendingPurchases();
        }

        private System.Collections.IEnumerator StartInternal()
        {
            // The subscription keeps refund polling tied to connectivity. The direct call covers
            // the case where the network is already up, since no change event would fire for it.
            Reachability.StatusChanged += NetworkStatusChanged;
            if (ReachabilityStatus.Not_Reachable != Reachability.CurrentStatus)
            {
                NetworkStatusChanged(Reachability.CurrentStatus);
            }

            yield break;
        }

        private void StopInternal()
        {
            Reachability.StatusChanged -= NetworkStatusChanged;

            Singleton<Purchasing>.DestroyInstance(this);
        }

        /// <summary>
        /// Only the two full statuses start refund polling. Every other status stops it.
        /// </summary>
        private void NetworkStatusChanged(ReachabilityStatus a_status)
        {
            Catalog.LogStatus("Purchasing::NetworkStatusChanged status-" + a_status);

            if (ReachabilityStatus.Mobile_Full == a_status || ReachabilityStatus.WiFi_Full == a_status)
            {
                StartCheckRefunds();
            }
            else
            {
                StopCheckRefunds();
            }
        }

        private void StartPendingPurchases()
        {
            Catalog.LogStatus("Purchasing::StartPendingPurchases");

            // Nothing is requested before the store manager is open.
            if (Manager.IsOpen)
            {
                NativeStore.GetPendingPurchases(Instance.HandlePendingPurchases);
            }
        }

        /// <summary>
        /// The branches are checked in order. A pending item with a stored receipt resumes it, an
        /// unavailable item is refused with code -2, a real-currency item buys with money, and
        /// anything else buys with in-game currency. A closed manager also answers with -2.
        /// </summary>
        private void StartPurchase(Item a_item, Action<Response> a_callback)
        {
            Catalog.LogStatus("Purchasing::StartPurchase item-" + a_item.title);

            if (Manager.IsOpen)
            {
                Transaction transaction = null;
                if (Item.Availability.Pending == a_item.availability && null != a_item.pendingReceipt)
                {
                    transaction = new PendingTransaction(a_item, a_item.pendingReceipt, a_callback);
                }
                else if (Item.Availability.NotAvailable == a_item.availability)
                {
                    if (null != a_callback)
                    {
                        a_callback(new Response(a_item, State.Validate, -2, "Item is not available, may not be configured in vendor or has no more purchases allowed"));
                    }
                }
                else if (Currency.TenderType.Real == a_item.currency)
                {
                    transaction = new RealTransaction(a_item, a_callback);
                }
                else
                {
                    transaction = new GameTransaction(a_item, a_callback);
                }

                if (null != transaction)
                {
                    QueueTransaction(transaction);
                }
            }
            else
            {
                if (null != a_callback)
                {
                    a_callback(new Response(a_item, State.Validate, -2, "Store is not initialized yet"));
                }
            }
        }

        /// <summary>
        /// Transactions run one at a time. A new one starts at once only when the list was empty
        /// before this Add. Otherwise PurchaseFinished starts it later.
        /// </summary>
        private void QueueTransaction(Transaction a_transaction)
        {
            Catalog.LogStatus("Purchasing::QueueTransaction");

            m_pendingTransactions.Add(a_transaction);
            if (m_pendingTransactions.Count <= 1)
            {
                a_transaction.Start();
            }
        }

        /// <summary>
        /// Native callback for each pending receipt. Only successful responses with a receipt whose
        /// sku is in the catalog are queued, and the same receipt token is never queued twice at
        /// once.
        /// </summary>
        private void HandlePendingPurchases(int a_response, IReceipt a_receipt)
        {
            Catalog.LogStatus("Purchasing::HandlePendingPurchases resp-" + a_response);

            if (Manager.IsOpen)
            {
                if ((int)StoreQueryResponse.Success == a_response && null != a_receipt)
                {
                    Item pendingItem = Catalog.GetItem(a_receipt.Sku);
                    if (null != pendingItem)
                    {
                        var pendingAlreadyExists = m_pendingTransactions.OfType<PendingTransaction>().FirstOrDefault(trans => trans.Receipt.ReceiptToken == a_receipt.ReceiptToken);
                        if(null == pendingAlreadyExists)
                        {
                            // The delegate is copied when the transaction is built, so handlers
                            // added to PendingCallback afterwards are not called for this
                            // transaction.
                            Transaction transaction = new PendingTransaction(pendingItem, a_receipt, pendingCallback);
                            QueueTransaction(transaction);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assumes the finished transaction is the head, which holds because only the head is ever
        /// started. It then starts the next transaction, removing any null entries ahead of it.
        /// </summary>
        private void PurchaseFinished(Transaction a_transaction)
        {
            Catalog.LogStatus("Purchasing::PurchaseFinished");

            //I dont think this should ever not be the first one, but just check to be safe
            if (null != a_transaction)
            {
                if (m_pendingTransactions.Count > 0)
                {
                    m_pendingTransactions.RemoveAt(0);
                }
            }

            if (m_pendingTransactions.Count > 0)
            {
                Transaction transaction = null;
                while (null == transaction)
                {
                    transaction = m_pendingTransactions[0];
                    if (null != transaction)
                    {
                        transaction.Start();
                    }
                    else
                    {
                        m_pendingTransactions.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Setting the flag before the check lets a running loop keep going. A second loop starts
        /// only when none is active.
        /// </summary>
        private void StartCheckRefunds()
        {
            Catalog.LogStatus("Purchasing::StartCheckRefunds");

            m_contCheckRefund = true;

            if (!m_refundProcessingActive)
            {
                Runnable.Run(RefundProcessor(), "PurchaseRefundProcessor");
            }
        }

        /// <summary>
        /// Clearing the flag does not interrupt a wait. The loop notices it after its next
        /// five-minute wait.
        /// </summary>
        private void StopCheckRefunds()
        {
            Catalog.LogStatus("Purchasing::StopCheckRefunds");

            m_contCheckRefund = false;
        }

        /// <summary>
        /// Asks the server for pending refunds at least once, then after each five-minute wait in
        /// real time checks the flag and repeats while it is set. Refunds are applied one per
        /// frame. When the request fails or returns a nonzero status, that round does nothing.
        /// </summary>
        private IEnumerator RefundProcessor()
        {
            Catalog.LogStatus("Purchasing::RefundProcessor");

            // Marked active for the life of the loop, so StartCheckRefunds does not launch a
            // second loop while one is running or waiting.
            m_refundProcessingActive = true;
            do
            {
                string refundURL = ClientConfig.Instance().Get<string>("StoreURL", null) + "pendingRefunds";

                WWWForm refundForm = new WWWForm();
                string cid = LoginIDs.CID;
                refundForm.AddField("cid", cid);

                OBMELIO.Request request = OBMELIO.RequestContentsWithTransaction(refundURL, cid, refundForm, -1f);

                while (!request.isDone)
                {
                    yield return null;
                }

                if (OBMELIO.Status.Success == request.Status)
                {
                    JObject requestResponse = request.json;
                    if (null != requestResponse)
                    {
                        int status = requestResponse.Value<int>("status");
                        if (status == 0)
                        {
                            JArray result = requestResponse.Value<JArray>("result");
                            // The JSON "result" array is turned into RefundData entries, each
                            // holding the items to reverse.
                            List<RefundData> pendingRefunds = JsonConvert.DeserializeObject<List<RefundData>>(result.ToString());

                            for (int i = 0; i < pendingRefunds.Count; ++i)
                            {
                                RefundData refund = pendingRefunds[i];
                                RefundItems(refund);
                                yield return null;
                            }
                        }
                    }
                }

                yield return new WaitForSecondsRealtime(5 * 60f);   // Check every 5 minutes
            } 
            while (m_contCheckRefund);

            m_refundProcessingActive = false;
        }

        /// <summary>
        /// For each refunded item whose creator allows refunds, the price is returned to the
        /// refund's currency, the items are taken back through the creator and RefundEvent fires.
        /// Items without a creator, or whose creator refuses refunds, are skipped silently.
        /// </summary>
        private void RefundItems(RefundData a_refund)
        {
            Catalog.LogStatus("Purchasing::RefundItems");

            Currency currency = Exchange.GetCurrency(a_refund.currencyCode);
            for (int i = 0; i < a_refund.items.Count; ++i)
            {
                Creator storeCreator = Manager.ItemFactory.GetCreator<Creator>(a_refund.items[i].itemId);
                if (null != storeCreator && storeCreator.CanRefund)
                {
                    // An unknown currency code skips the money return, but the items are still
                    // taken back and reported.
                    if (null != currency)
                    {
                        PurchaseInfo purchaseInfo = new PurchaseInfo(Ledger.Reason.Refund);
                        purchaseInfo.itemType = storeCreator.ItemType;
                        purchaseInfo.templateId = storeCreator.ID;
                        purchaseInfo.quantity = a_refund.items[i].quantity;
                        purchaseInfo.transactionReferenceNumber = a_refund.transRefNum;
                        currency.Add(a_refund.items[i].price, purchaseInfo);
                    }

                    storeCreator.Refund(a_refund.items[i].quantity, a_refund.transRefNum, Ledger.Reason.Refund);

                    if (null != refundCallback)
                    {
                        refundCallback(a_refund.items[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a Response to Success, Pending, Canceled or Failed. A null response gives Failed
        /// and code 0 gives Success. A nonzero code at ReceiptValidation is Pending unless it is
        /// 1102 or 1103, a Pending code at Store is Pending, code 3 at Store is Canceled, and
        /// everything else is Failed.
        /// </summary>
        public static Result EvaluatePurchase(Response a_response)
        {
            Result result = Result.Failed;

            if (null != a_response)
            {
                if (0 != a_response.ResponseCode)
                {
                    // A Response for State.ReceiptValidation with code 1, for example, becomes
                    // Pending, while the same code at State.Store becomes Failed.
                    if ((State.ReceiptValidation == a_response.State && 1102 != a_response.ResponseCode && 1103 != a_response.ResponseCode) ||
                            (State.Store == a_response.State && (int)StoreQueryResponse.Pending == a_response.ResponseCode))
                    {
                        result = Result.Pending;
                    }
                    else if (State.Store == a_response.State && 3 == a_response.ResponseCode)
                    {
                        result = Result.Canceled;
                    }
                    else
                    {
                        result = Result.Failed;
                    }
                }
                else
                {
                    result = Result.Success;
                }
            }

            return result;
        }

        /// <summary>
        /// Contract for one step. Execute starts the work, the loop polls IsComplete, and then it
        /// reads IsSuccessful. ResponseCode is writable so that the debug override can replace it
        /// before success is judged.
        /// </summary>
        private interface ITransactionState
        {
            bool IsComplete { get; }
            bool IsSuccessful { get; }
            int ResponseCode { get; set; }
            string ResponseMessage { get; }

            void Execute();
        }

        /// <summary>
        /// Set while refund polling should continue. The loop reads it after each wait.
        /// </summary>
        private bool m_contCheckRefund;
        private bool m_refundProcessingActive;
        
        /// <summary>
        /// Static delegates behind the public events, shared by every Purchasing instance.
        /// </summary>
        private static Action<Response> pendingCallback;
        private static OnPendingPrompt pendingPrompt;
        private static Action<Product> refundCallback;
        /// <summary>
        /// Queue of transactions. Index 0 is the running one, and PurchaseFinished removes it when
        /// its callback has run.
        /// </summary>
        private List<Transaction> m_pendingTransactions = new List<Transaction>();
    }
}
