/*
 * Fetches rows from a spreadsheet web service and turns the JSON reply into typed arrays passed to
 * a callback. The public RequestApexData overloads start coroutines through RequestData, then call
 * Deserialize on each element before passing the array on. The form that takes an array of names
 * tries the sheets one by one until one returns data. GetDataCoroutine builds the query and polls
 * a WWW request each frame up to maxWaitTime. It rejects errors and a password-refusal reply, then
 * parses either into a new array or into existing objects. Every failure passes null to the
 * callback, and _currentStatus holds the latest progress text.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace CalvoNex
{
    public class GoogleSpreadSheetConnector : MonoBehaviour
    {
        /// <summary>
        /// Simple builds a new array from the reply; Overwrite fills the existing objects in
        /// dataToOverWrite in place and returns that same array.
        /// </summary>
        public enum DeserializeType
        {
            Simple,
            Overwrite
        }

        public delegate void RequestCallback<T>(T[] dataArray);

        public string webServiceUrl = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";

        public string spreadsheetId = "YOUR_SPREADSHEET_ID";

        public bool debugMode;

        public string password = "YOUR_PASSWORD";

        /// <summary>
        /// Seconds of summed frame time a request may poll before it is abandoned and reported as a
        /// connection error.
        /// </summary>
        public float maxWaitTime = 30f;

        public string dataLogSheetName = "DataLog";

        private bool _updating;

        private string _currentStatus;

        // Start is called before the first frame update
        void Start()
        {
            _updating = false;
            _currentStatus = "Offline";
        }

        /// <summary>
        /// Method to be called when searching data from Google Docs.
        /// </summary>
        public void RequestApexData<T>(string[] sheetnames, DeserializeType dType = DeserializeType.Simple, T[] dataToOverWrite = null, RequestCallback<T> callbackRequest = null)
            where T : IApexSerializable
        {
            // Deserialize runs on the elements only when the array is non-null; a failed request
            // sends null straight to callbackRequest.
            RequestData<T>(sheetnames, dType, dataToOverWrite, data =>
            {
                if (data != null)
                {
                    int dataLength = data.Length;
                    for (int i = 0; i < dataLength; i++)
                    {
                        data[i].Deserialize();
                    }
                }
                InvokeCallback(callbackRequest, data);
            });
        }

        /// <summary>
        /// Method to be called when searching data from Google Docs.
        /// </summary>
        public void RequestApexData<T>(string sheetname, DeserializeType dType = DeserializeType.Simple, T[] dataToOverWrite = null, RequestCallback<T> callbackRequest = null)
            where T : IApexSerializable
        {
            RequestData<T>(sheetname, dType, dataToOverWrite, data =>
            {
                if (data != null)
                {
                    int dataLength = data.Length;
                    for (int i = 0; i < dataLength; i++)
                    {
                        data[i].Deserialize();
                    }
                }
                InvokeCallback(callbackRequest, data);
            });
        }

        /// <summary>
        /// Method to be called when searching data from Google Docs.
        /// </summary>
        void RequestData<T>(string sheetname, DeserializeType dType = DeserializeType.Simple, T[] dataToOverWrite = null, RequestCallback<T> callbackRequest = null)
        {
            StartCoroutine(GetDataCoroutine(sheetname, dType, dataToOverWrite, callbackRequest));
        }

        void RequestData<T>(string[] sheetnames, DeserializeType dType = DeserializeType.Simple, T[] dataToOverWrite = null, RequestCallback<T> callbackRequest = null)
        {
            StartCoroutine(RequestDataWithSheetNamesCoroutine(sheetnames, dType, dataToOverWrite, callbackRequest));
        }

        /// <summary>
        /// Each sheet is awaited in turn through yield return StartCoroutine, and the inner
        /// callback runs before that inner coroutine ends, so successful reflects the sheet just
        /// tried. For names ["A","B"], if A returns null and B parses, the callback gets B's array
        /// and later names are never requested; with no names or all failures it gets null.
        /// </summary>
        IEnumerator RequestDataWithSheetNamesCoroutine<T>(string[] sheetnames, DeserializeType dType = DeserializeType.Simple, T[] dataToOverWrite = null, RequestCallback<T> callbackRequest = null)
        {
            int sheetNameLen = sheetnames.Length;
            bool successful = false;
            T[] callbackResult = null;
            for (int i = 0; i < sheetNameLen; i++)
            {
                string sheetName = sheetnames[i];
                yield return StartCoroutine(GetDataCoroutine(sheetName, dType, dataToOverWrite, result =>
                {
                    successful = result != null;
                    callbackResult = result;
                }));
                if (successful) break;
            }
            InvokeCallback(callbackRequest, callbackResult);
        }

        /// <summary>
        /// Coroutine to do the search for data.
        /// </summary>
        IEnumerator GetDataCoroutine<T>(string sheetname,
            DeserializeType dType = DeserializeType.Simple, T[] dataToOverWrite = null,
            RequestCallback<T> callbackRequest = null)
        {
            var connectionString = webServiceUrl + "?ssid=" + spreadsheetId + "&sheet=" + sheetname + "&pass=" + password + "&action=GetData";
            // The logged address swaps the password parameter for asterisks by text replacement.
            if (debugMode) Debug.Log("Connecting to webservice on " + connectionString.Replace("&pass=" + password, "&pass=***"));

            WWW www = new WWW(connectionString);
            float elapsedTime = 0.0f;

            _currentStatus = "Stablishing Connection... ";

            // Polls once per frame; elapsedTime adds Time.deltaTime, so at 60 frames per second a
            // 30 second limit is about 1800 polls.
            while (!www.isDone)
            {
                elapsedTime += Time.deltaTime;

                if (elapsedTime >= maxWaitTime)
                {
                    _currentStatus = "Max wait time reached, connection aborted.";
                    _updating = false;
                    break;
                }

                yield return null;
            }

            // A timeout leaves isDone false after the break, so this one test covers both timeouts
            // and transport errors.
            if (!www.isDone || !string.IsNullOrEmpty(www.error))
            {
                _currentStatus = "Connection error after " + elapsedTime + " seconds: " + www.error;
                if (debugMode) Debug.LogError(_currentStatus);

                _updating = false;

                InvokeCallback(callbackRequest, null);

                yield break;
            }

            var jsonString = www.text;

            Debug.Log($"{elapsedTime} : {jsonString}");

            _currentStatus = "Connection stablished, parsing data...";

            // The service reports a rejected password as a JSON string literal, so the whole body
            // is compared including its quotes.
            if (jsonString == "\"Incorrect Password.\"")
            {
                _currentStatus = "Connection error: Incorrect Password.";
                if (debugMode) Debug.LogError(_currentStatus);

                _updating = false;

                InvokeCallback(callbackRequest, null);
                yield break;
            }

            T[] parsedData = null;

            //parse json
            try
            {
                // Overwrite parses each reply element into the matching object of dataToOverWrite;
                // Simple and any other value fall through to default and build a new array.
                switch (dType)
                {
                    case DeserializeType.Overwrite:
                        JsonUtilityExtensions.FromJsonOverwriteArray(jsonString, dataToOverWrite);

                        parsedData = dataToOverWrite;
                        break;
                    case DeserializeType.Simple:

                    default:
                        parsedData = JsonUtilityExtensions.FromJsonArray<T>(jsonString);
                        break;
                }
            }
            catch
            {
                // Any exception from either parser ends here, so malformed JSON also yields a null
                // callback.
                _currentStatus = $"Data error: could not parse retrieved data as json: {www.text}";
                if (debugMode) Debug.LogError(_currentStatus);
                _updating = false;
                InvokeCallback(callbackRequest, null);
                yield break;
            }

            _currentStatus = "Data Successfully Retrieved!";

            _updating = false;

            InvokeCallback(callbackRequest, parsedData);
        }

        #region Send Data

        /// <summary>
        /// Starts the send and returns at once; no callback reports the outcome.
        /// </summary>
        public void SendData(string key, string value)
        {
            StartCoroutine(SendDataCoroutine(key, value));
        }

        IEnumerator SendDataCoroutine(string key, string value)
        {
            // key and value are percent-escaped, with null sent as an empty value, so separators
            // inside them cannot break the query.
            string connectionString = webServiceUrl + "?ssid=" + spreadsheetId + "&sheet=" + dataLogSheetName + "&pass=" + password + "&key=" + Uri.EscapeDataString(key ?? string.Empty) + "&value=" + Uri.EscapeDataString(value ?? string.Empty) + "&action=SetData";
            if (debugMode) Debug.Log("Connection String: " + connectionString.Replace("&pass=" + password, "&pass=***"));

            WWW www = new WWW(connectionString);

            float elapsedTime = 0.0f;

            while (!www.isDone)
            {
                elapsedTime += Time.deltaTime;

                if (elapsedTime >= maxWaitTime) break;

                yield return null;
            }

            // Failures are logged here whether or not debugMode is on.
            if (!www.isDone || !string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.text + " " + www.error);
                yield break;
            }

            string jsonString = (string)www.text;

            // Both reply checks just end the coroutine; the reply is not reported anywhere.
            if (jsonString.Contains("Incorrect Password"))
            {
                yield break;
            }
            if (jsonString.Contains("RCVD OK"))
            {
                yield break;
            }
        }
        #endregion

        /// <summary>
        /// Shared by all paths so that a null callback is skipped rather than invoked.
        /// </summary>
        private void InvokeCallback<T>(RequestCallback<T> callbackRequest, T[] value)
        {
            if (callbackRequest != null)
            {
                callbackRequest(value);
            }
        }
    }
}
