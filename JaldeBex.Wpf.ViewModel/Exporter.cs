using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;

using JaldeBex.Configuration;
using JaldeBex.Application;
using JaldeBex.General;

namespace JaldeBex.Wpf.ViewModel
{
    /// <summary>
    /// Event class for notifying that new messages are available
    /// </summary>
    public class ExporterMessageReceivedEventArgs : EventArgs
    {
        List<String> _messages;

        /// <summary>
        /// The list is copied because the exporter clears its own buffer right after building these
        /// arguments.
        /// </summary>
        public ExporterMessageReceivedEventArgs(List<String> messages)
        {
            _messages = new List<string>(messages);
        }

        public IList<String> Messages
        {
            get
            {
                // Handlers get a read-only view, so one subscriber cannot change what the next one
                // sees.
                return new System.Collections.ObjectModel.ReadOnlyCollection<string>(_messages);
            }
        }
    }

    /// <summary>
    /// Bridges the exporter, which runs on a background thread, to the GUI: reports are buffered
    /// under a lock and flushed to the GUI thread through ReportProgress.
    /// </summary>
    public class ViewModelExporter : IFileReporter, IReporter
    {
        #region MemberVariables
        IOptions _exportOptions;
        BackgroundWorker _worker;

        // We will receive new messages in whichever thread the exporter is in (the
        // background worker's thread).  This - although slightly more complex - gives
        // us an opportunity to send the GUI more detailed events as they accumulate.
        List<String> _messages = new List<string>();
        List<String> _warnings = new List<string>();
        object _lock = new object();

        int _messageCount = 0;
        int _warningCount = 0;
        int _errorCount = 0;
        #endregion

        #region Public Methods

        public ViewModelExporter(IOptions exportOptions)
        {
            _exportOptions = exportOptions;
        }

        /// <summary>
        /// Counters and buffers are reset on each call; a new worker is made each time because a
        /// BackgroundWorker cannot be restarted while it is busy.
        /// </summary>
        public void Export()
        {
            _messages.Clear();
            _warnings.Clear();

            _messageCount = 0;
            _errorCount = 0;
            _warningCount = 0;

            // setup the background worker
            _worker = new BackgroundWorker();
            _worker.ProgressChanged += this._worker_ProgressChanged;
            _worker.DoWork += this._worker_DoWork;
            _worker.RunWorkerCompleted += this._worker_RunWorkerCompleted;
            _worker.WorkerReportsProgress = true;
            _worker.RunWorkerAsync();
        }
        #endregion

        #region Private Methods
        void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            JaldeBex.Application.Exporter exporter = new JaldeBex.Application.Exporter(this);
            exporter.Export(_exportOptions);
        }

        /// <summary>
        /// Runs on the GUI thread. Each call takes everything buffered so far, so one event may
        /// carry several lines, and a later call may find the buffers empty and raise nothing.
        /// </summary>
        void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ExporterMessageReceivedEventArgs messagesArgs = null;
            ExporterMessageReceivedEventArgs warningsArgs = null;
            lock (_lock)
            {
                messagesArgs = new ExporterMessageReceivedEventArgs(_messages);
                _messages.Clear();
                warningsArgs = new ExporterMessageReceivedEventArgs(_warnings);
                _warnings.Clear();
            }
            if (messagesArgs.Messages.Count > 0)
            {
                if(MessageReceived != null) { MessageReceived(this, messagesArgs); }
            }
            if (warningsArgs.Messages.Count > 0)
            {
                if (WarningReceived != null) { WarningReceived(this, warningsArgs); }
            }
        }

        void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception that escaped the export is reported as an error, so the export fails.
            if (e.Error != null)
            {
                _errorCount++;
                lock (_lock)
                {
                    _messages.Add(e.Error.Message);
                }
                _worker_ProgressChanged(sender, null);
            }

            // Finished is raised after the worker is dropped, so a handler may start another
            // export at once.
            _worker = null;
            if (Finished != null) { Finished(this, new EventArgs()); }
        }


        #endregion

        #region IFileReporter Members

        /// <summary>
        /// Location-tagged reports become "file(line): text", e.g. "a.h(12): text".
        /// </summary>
        public void ReportMessage(string filename, long lineNumber, string message)
        {
            ReportMessage(String.Format("{0}({1}): {2}", filename, lineNumber, message));
        }

        public void ReportWarning(string filename, long lineNumber, string message)
        {
            ReportWarning(String.Format("{0}({1}): {2}", filename, lineNumber, message));
        }

        public void ReportError(string filename, long lineNumber, string message)
        {
            ReportError(String.Format("{0}({1}): {2}", filename, lineNumber, message));
        }

        #endregion

        #region IReporter Members

        /// <summary>
        /// Called from the separate thread this exporter runs in, possibly in
        /// high frequency.  We must be careful and fast!
        /// </summary>
        /// <param name="message"></param>
        public void ReportMessage(string message)
        {
            _messageCount++;

            lock (_lock)
            {
                _messages.Add(message);
            }
            _worker.ReportProgress(50);
        }

        /// <summary>
        /// Called from the separate thread this exporter runs in, possibly in
        /// high frequency.  We must be careful and fast!
        /// </summary>
        /// <param name="message"></param>
        public void ReportWarning(string message)
        {
            _warningCount++;

            lock (_lock)
            {
                _warnings.Add(message);
            }
            _worker.ReportProgress(50);
        }

        /// <summary>
        /// Called from the separate thread this exporter runs in, possibly in
        /// high frequency.  We must be careful and fast!
        /// </summary>
        /// <param name="message"></param>
        public void ReportError(string message)
        {
            // Errors go to the message buffer, not the warnings, so they appear in the lower
            // window; only the count tells them apart.
            _errorCount++;

            lock (_lock)
            {
                _messages.Add(message);
            }
            _worker.ReportProgress(50);
        }

        public int MessageCount
        {
            get { return _messageCount; }
        }

        public int WarningCount
        {
            get { return _warningCount; }
        }

        #endregion

        #region Public Properties
        public int ErrorCount
        {
            get { return _errorCount; }
        }
        #endregion

        #region Notifications
        public event EventHandler<ExporterMessageReceivedEventArgs> MessageReceived;
        public event EventHandler<ExporterMessageReceivedEventArgs> WarningReceived;
        public event EventHandler Finished;
        #endregion
    }
}
