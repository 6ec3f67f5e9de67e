// Stand-in for the server's IDMModelServices: the model's trace and progress notifications,
// which the server writes to its trace output.
using System;
using System.IO;

public sealed class DMModelServices
{
    public TextWriter Output = Console.Out;
    internal long m_lastJobID;
}

public unsafe struct IDMModelServices
{
    internal IntPtr m_hObject;

    public IDMModelServices(DMModelServices services)
    {
        m_hObject = DMHandle.Alloc(services);
    }

    public static int EmitTraceNotification(IDMModelServices* p, string in_strText, long in_lParam1, long in_lParam2)
    {
        DMHandle.Target<DMModelServices>(p->m_hObject).Output.WriteLine("Trace: {0} ({1}, {2})", in_strText, in_lParam1, in_lParam2);
        return DMHandle.S_OK;
    }

    /// <summary>A START with job id 0 is given a new job id.</summary>
    public static int FireProgressNotification(IDMModelServices* p, DM_PROGRESS_NOTIFICATION_ENUM in_kind, long* io_pJobID, string in_strText, bool in_fSuccess)
    {
        DMModelServices svc = DMHandle.Target<DMModelServices>(p->m_hObject);
        if (in_kind == DM_PROGRESS_NOTIFICATION_ENUM.DM_PROGRESS_START && *io_pJobID == 0)
            *io_pJobID = ++svc.m_lastJobID;
        else if (*io_pJobID == 0)
            return DMHandle.E_INVALIDARG;
        string kind = in_kind == DM_PROGRESS_NOTIFICATION_ENUM.DM_PROGRESS_START ? "start"
            : in_kind == DM_PROGRESS_NOTIFICATION_ENUM.DM_PROGRESS_PROGRESS ? "progress" : (in_fSuccess ? "end" : "failed");
        svc.Output.WriteLine("Progress job {0} {1}: {2}", *io_pJobID, kind, in_strText);
        return DMHandle.S_OK;
    }
}
