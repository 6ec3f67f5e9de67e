using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Microsoft.SqlServer.DataMining.PluginAlgorithms
{
    internal static class LocalConstants
    {
        internal const uint S_OK = 0;
        internal const uint S_FALSE = 1;
        internal const uint E_NOTIMPL = 0x80004001;
        internal const uint E_FAIL = 0x80004005;
        internal const uint E_INVALIDARG = 0x80070057;
    }

    /// <summary>
    /// Turns errors into the HRESULTs the server expects, keeping their text as error info.
    /// </summary>
    internal static class Global
    {
        internal static void TraceCOMError(Int32 hRet)
        {
            Trace.WriteLine(String.Format("Data mining server call failed: 0x{0:X8}", hRet));
        }

        /// <summary>
        /// The server's own failure goes back unchanged.
        /// </summary>
        internal static Int32 DMHRESULTFromServerError(DMEngineException e)
        {
            return e.Result;
        }

        /// <summary>
        /// The message becomes the error info the server reads; a failure HRESULT carried by the
        /// exception is kept, anything else reports E_FAIL.
        /// </summary>
        internal static Int32 DMHRESULTFromAlgorithmError(Exception e)
        {
            DMErrorInfo.SetErrorInfo(e.Message);
            return e.HResult < 0 ? e.HResult : unchecked((int)LocalConstants.E_FAIL);
        }

        internal static Int32 DMHRESULTFromException(Exception e)
        {
            DMEngineException engineEx = e as DMEngineException;
            return (null != engineEx) ? DMHRESULTFromServerError(engineEx) : DMHRESULTFromAlgorithmError(e);
        }

        /// <summary>
        /// Throws the server's failure so it travels back to it unchanged.
        /// </summary>
        internal static void Check(Int32 hr)
        {
            if (hr < 0)
            {
                throw new DMEngineException(hr);
            }
        }

        /// <summary>
        /// Runs an export's body; an exception becomes the HRESULT the server gets back.
        /// </summary>
        internal static Int32 Export(Action body)
        {
            try
            {
                body();
            }
            catch (Exception e)
            {
                return DMHRESULTFromException(e);
            }
            return unchecked((int)LocalConstants.S_OK);
        }

        internal static unsafe Int32 ExportString(IDMContextServices* in_pContext, int* io_pstr, Func<String> get)
        {
            String text = null;
            int hr = Export(() => text = get());
            return (hr < 0) ? hr : IDMContextServices.SetString(in_pContext, io_pstr, text);
        }

        internal static unsafe Int32 ExportValue<T>(T* out_pValue, Func<T> get) where T : unmanaged
        {
            T value = default(T);
            int hr = Export(() => value = get());
            if (hr >= 0)
            {
                *out_pValue = value;
            }
            return hr;
        }

        internal static unsafe Int32 ExportArray<T>(T** out_prg, UInt32* out_pc, Func<T[]> get) where T : unmanaged
        {
            T[] items = null;
            int hr = Export(() => items = get());
            if (hr >= 0)
            {
                *out_prg = AllocArray(items);
                *out_pc = (UInt32)items.Length;
            }
            return hr;
        }

        internal static unsafe int NewString(IDMContextServices* in_pContext, String text)
        {
            int hString = 0;
            Check(IDMContextServices.SetString(in_pContext, &hString, text));
            return hString;
        }

        internal static unsafe String GetString(IDMContextServices* in_pContext, int* in_pstr)
        {
            String text;
            Check(IDMContextServices.GetString(in_pContext, in_pstr, out text));
            return text;
        }

        /// <summary>
        /// Every interface an object implements reports its errors through error info.
        /// </summary>
        internal static unsafe Int32 InterfaceSupportsErrorInfo(object o, _GUID* riid)
        {
            Guid iid = *(Guid*)riid;
            foreach (Type t in o.GetType().GetInterfaces())
            {
                if (t.GUID == iid)
                {
                    return unchecked((int)LocalConstants.S_OK);
                }
            }
            return unchecked((int)LocalConstants.S_FALSE);
        }

        /// <summary>
        /// Copies an array into memory allocated for the server, which frees it.
        /// </summary>
        internal static unsafe T* AllocArray<T>(T[] items) where T : unmanaged
        {
            T* rg = (T*)Marshal.AllocCoTaskMem(Math.Max(1, items.Length) * sizeof(T));
            for (int i = 0; i < items.Length; i++)
            {
                rg[i] = items[i];
            }
            return rg;
        }
    }
}
