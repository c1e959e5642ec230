using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using Microsoft.Diagnostics.Tracing.Session;

namespace EzPing.Core.Diagnostic
{
    /// <summary>
    /// Watches the kernel's trace for processes that open and close and for their TCP traffic. The
    /// events are raised on a background thread.
    /// </summary>
    public sealed class ProcessObserver
    {
        private readonly Dictionary<int, Process> m_processes = new Dictionary<int, Process>();
        private TraceEventSession m_session;

        public event Action<Process> ProcessOpened;
        public event Action<Process> ProcessClosed;
        public event Action<TcpIpTraceData> ProcessDownload;
        public event Action<TcpIpSendTraceData> ProcessUpload;

        public void Start()
        {
            // Start is idempotent: a second call while a session exists does nothing.
            if (m_session != null)
            {
                return;
            }

            // The kernel provider can only be enabled on the session of this fixed name.
            var session = new TraceEventSession(KernelTraceEventParser.KernelSessionName);
            session.EnableKernelProvider(KernelTraceEventParser.Keywords.Process | KernelTraceEventParser.Keywords.NetworkTCPIP);
            var kernel = session.Source.Kernel;
            kernel.ProcessStart += data => Open(data.ProcessID);
            kernel.ProcessStop += data => Close(data.ProcessID);
            kernel.TcpIpRecv += data => ProcessDownload?.Invoke(data);
            kernel.TcpIpSend += data => ProcessUpload?.Invoke(data);
            // The session is stored before the thread starts, so a Stop right after Start still
            // finds it.
            m_session = session;

            new Thread(() =>
            {
                // The trace only reports processes that start later, so the ones already running
                // are reported first.
                foreach (var process in Process.GetProcesses())
                {
                    Opened(process);
                }
                // This call blocks until the session is disposed, so it runs on its own background
                // thread.
                session.Source.Process();
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            // Disposing the session ends the blocking Process call, and with it the thread.
            m_session?.Dispose();
            m_session = null;
        }

        private void Open(int processId)
        {
            try
            {
                Opened(Process.GetProcessById(processId));
            }
            catch (ArgumentException)
            {
                // The process has already exited.
            }
        }

        private void Opened(Process process)
        {
            lock (m_processes)
            {
                // The indexer overwrites, so a reused Id replaces the earlier entry instead of
                // throwing.
                m_processes[process.Id] = process;
            }
            ProcessOpened?.Invoke(process);
        }

        private void Close(int processId)
        {
            Process process;
            lock (m_processes)
            {
                // A stop for a process that was never recorded raises no ProcessClosed.
                if (!m_processes.TryGetValue(processId, out process))
                {
                    return;
                }
                m_processes.Remove(processId);
            }
            // Handlers are invoked outside the lock.
            ProcessClosed?.Invoke(process);
        }
    }
}
