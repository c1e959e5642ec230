/*
 * Keeps a live list of running applications built from process observer events: opened processes
 * are grouped under an application item keyed by executable path, and closed processes are
 * removed, dropping an application once it has no processes left. Download and upload byte counts
 * arrive as trace events and are added to the matching process on the dispatcher thread, while
 * each refresh timer tick makes the applications report their summed speeds. Sort commands reorder
 * the children by a column and then move pinned applications to the top. In ranked mode a newly
 * seen application also gets an outbound block firewall rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Diagnostics.Tracing.Parsers.Kernel;
using System.Runtime.Serialization;
using System.Diagnostics;
using EzPing.Core.Diagnostic;
using EzPing.Core.Networking.Firewall;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Globalization;

namespace Traffic
{
    public sealed class ApplicationList : NodeBase
    {
        [DataContract(Name = "Sorting")]
        public enum SortEnum
        {
            [EnumMember]
            NameAsc = 0,

            [EnumMember]
            NameDes = 1,

            [EnumMember]
            DownloadAsc = 2,

            [EnumMember]
            DownloadDes = 3,

            [EnumMember]
            UploadAsc = 4,

            [EnumMember]
            UploadDes = 5,

            [EnumMember]
            PriorityAsc = 6,

            [EnumMember]
            PriorityDes = 7
        }

        /// <summary>
        /// Supplies the dispatcher, the refresh timer and the settings model that this list depends
        /// on.
        /// </summary>
        private readonly AppViewModel m_mainViewModel;

        /// <summary>
        /// Cache from executable path to its application item, so repeated process starts of one
        /// program skip the dispatcher lookup; the dictionary compares keys case-sensitively.
        /// </summary>
        private readonly Dictionary<string, ApplicationItem> m_applicationInstances = new Dictionary<string, ApplicationItem>();
        /// <summary>
        /// Maps a process Id to its child node, so close and traffic events can find the node
        /// directly; events for Ids not in this map are ignored.
        /// </summary>
        private readonly Dictionary<int, ManagedProcess> m_applicationProcesses = new Dictionary<int, ManagedProcess>();

        private readonly ProcessObserver m_processObserver = new ProcessObserver();

        /// <summary>
        /// Per-column toggles: true means the next click sorts that column ascending, false means
        /// descending. Each column keeps its own toggle, so switching columns does not reset the
        /// others.
        /// </summary>
        private bool m_applicationSortByNameOrder;
        private bool m_applicationSortByDownloadOrder;
        private bool m_applicationSortByUploadOrder;
        private bool m_applicationSortByPriorityOrder;

        private SortEnum m_sort;

        private readonly RelayCommand m_applicationSortByNameCommand;
        private readonly RelayCommand m_applicationSortByDownloadCommand;
        private readonly RelayCommand m_applicationSortByUploadCommand;
        private readonly RelayCommand m_applicationSortByPriorityCommand;

        /// <summary>
        /// Characters that EscapeFilterName replaces before an application name is used in a
        /// firewall rule name.
        /// </summary>
        private static readonly char[] InvalidCharacters = new[] { '(', ')', '/', '\\', '#', '*', '[', ']' };

        public SortEnum Sort
        {
            get => m_sort;
            set => SetProperty(ref m_sort, value, StringDecoder.GetString(1451454921));
        }

        public ProcessObserver ProcessObserver => m_processObserver;

        public IEnumerable<ApplicationItem> Applications => Children.OfType<ApplicationItem>();

        public Dispatcher Dispatcher => m_mainViewModel.Dispatcher;

        public RelayCommand SortByNameCommand => m_applicationSortByNameCommand;

        public bool SortByNameOrder
        {
            get => m_applicationSortByNameOrder;
            set => SetProperty(ref m_applicationSortByNameOrder, value, StringDecoder.GetString(1451454780));
        }

        public RelayCommand SortByDownloadCommand => m_applicationSortByDownloadCommand;

        public bool SortByDownloadOrder
        {
            get => m_applicationSortByDownloadOrder;
            set => SetProperty(ref m_applicationSortByDownloadOrder, value, StringDecoder.GetString(1451454758));
        }

        public RelayCommand SortByUploadCommand => m_applicationSortByUploadCommand;

        public bool SortByUploadOrder
        {
            get => m_applicationSortByUploadOrder;
            set => SetProperty(ref m_applicationSortByUploadOrder, value, StringDecoder.GetString(1451454732));
        }

        public RelayCommand SortByPriorityCommand => m_applicationSortByPriorityCommand;

        public bool SortByPriorityOrder
        {
            get => m_applicationSortByPriorityOrder;
            set => SetProperty(ref m_applicationSortByPriorityOrder, value, StringDecoder.GetString(1451454836));
        }

        public ApplicationList(AppViewModel mainViewModel)
        {
            m_mainViewModel = mainViewModel;
            // Every timer tick pushes fresh speed values to every application item.
            m_mainViewModel.RefreshTimer.Tick += OnTick;

            m_applicationSortByNameCommand = new RelayCommand(null, SortByName);
            m_applicationSortByDownloadCommand = new RelayCommand(null, SortByDownload);
            m_applicationSortByUploadCommand = new RelayCommand(null, SortByUpload);
            m_applicationSortByPriorityCommand = new RelayCommand(null, SortByPriority);

            // Observer events drive all changes to the list; the handlers below run on whatever
            // thread raises them and marshal tree changes through the dispatcher.
            m_processObserver.ProcessOpened += OnProcessOpened;
            m_processObserver.ProcessClosed += OnProcessClosed;
            m_processObserver.ProcessDownload += OnProcessDownload;
            m_processObserver.ProcessUpload += OnProcessUpload;
        }

        private void OnTick(object sender, EventArgs e)
        {
            foreach (var instance in Applications)
            {
                instance.NotifySpeedChanged();
            }
        }

        public void SaveSettings()
        {
            m_mainViewModel.SettingsModel.RefreshSpeeds();
        }

        /// <summary>
        /// Moves pinned applications ahead of the rest. OrderByDescending is a stable sort, so the
        /// order set by a column sort is kept within the pinned and unpinned groups.
        /// </summary>
        public void ResortApplications()
        {
            var applications = Applications.OrderByDescending(x => x.Pinned).ToList();
            Children.Clear();
            Children.AddRange(applications);
        }

        public void SortByName(object obj)
        {
            // Example: with the toggle false at start, the first click sorts names descending,
            // flips the toggle to true and records NameDes; the second click sorts ascending and
            // records NameAsc. The final resort then lifts pinned items above this order.
            var applications = SortByNameOrder ? Applications.OrderBy(x => x.Name).ToList() : Applications.OrderByDescending(x => x.Name).ToList();
            Children.Clear();
            Children.AddRange(applications);

            SortByNameOrder = !SortByNameOrder;
            Sort = SortByNameOrder ? SortEnum.NameDes : SortEnum.NameAsc;

            ResortApplications();
        }

        /// <summary>
        /// Same toggle scheme as SortByName, keyed on the current summed download speed; later
        /// speed changes do not reorder the list until the next click.
        /// </summary>
        public void SortByDownload(object obj)
        {
            var applications = SortByDownloadOrder ? Applications.OrderBy(x => x.DownloadSpeed).ToList() : Applications.OrderByDescending(x => x.DownloadSpeed).ToList();
            Children.Clear();
            Children.AddRange(applications);

            SortByDownloadOrder = !SortByDownloadOrder;
            Sort = SortByDownloadOrder ? SortEnum.DownloadDes : SortEnum.DownloadAsc;

            ResortApplications();
        }

        /// <summary>
        /// Same toggle scheme as SortByName, keyed on the current summed upload speed.
        /// </summary>
        public void SortByUpload(object obj)
        {
            var applications = SortByUploadOrder ? Applications.OrderBy(x => x.UploadSpeed).ToList() : Applications.OrderByDescending(x => x.UploadSpeed).ToList();
            Children.Clear();
            Children.AddRange(applications);

            SortByUploadOrder = !SortByUploadOrder;
            Sort = SortByUploadOrder ? SortEnum.UploadDes : SortEnum.UploadAsc;

            ResortApplications();
        }

        /// <summary>
        /// Same toggle scheme as SortByName, keyed on the requested priority rather than the active
        /// one.
        /// </summary>
        public void SortByPriority(object obj)
        {
            var applications = SortByPriorityOrder ? Applications.OrderBy(x => x.Priority).ToList() : Applications.OrderByDescending(x => x.Priority).ToList();
            Children.Clear();
            Children.AddRange(applications);

            SortByPriorityOrder = !SortByPriorityOrder;
            Sort = SortByPriorityOrder ? SortEnum.PriorityDes : SortEnum.PriorityAsc;

            ResortApplications();
        }

        private ApplicationItem FindOrCreateApplication(string name, string path)
        {
            // The search and the Add run together inside one dispatcher call, so two callers
            // cannot both miss and add the same path. Paths match ignoring case, unlike the cache
            // dictionary, so a path that differs only in case still reuses the existing item.
            return Dispatcher.Invoke(() =>
            {
                var application = Applications.FirstOrDefault(x => x.Location.Equals(path, StringComparison.OrdinalIgnoreCase));
                if (application != null)
                {
                    return application;
                }

                application = new ApplicationItem(name, path);
                Children.Add(application);
                return application;
            });
        }

        private ManagedProcess FindOrCreateProcess(Process process, ApplicationItem application)
        {
            return Dispatcher.Invoke(() => application.FindOrCreateProcess(process));
        }

        /// <summary>
        /// Registers a newly seen process under its application, creating the application on first
        /// sight.
        /// </summary>
        private void OnProcessOpened(Process process)
        {
            string name;
            // Reading process properties throws once the process has exited, so any failure here
            // simply drops the event.
            try
            {
                if (process.ProcessName == StringDecoder.GetString(1451454810))
                {
                    return;
                }

                // The monitor's own process is never listed.
                if (process.Id == Process.GetCurrentProcess().Id)
                {
                    return;
                }

                name = process.ProcessName;
            }
            catch
            {
                return;
            }

            // Processes whose executable path cannot be read, or comes back blank, are not
            // tracked.
            var location = ProcessUtils.GetProcessLocation(process, 1024);
            if (string.IsNullOrWhiteSpace(location))
            {
                return;
            }

            var application = m_applicationInstances.TryGetValue(location, out var applicationModel) ? applicationModel : FindOrCreateApplication(name, location);
            // Stores the item under its own Location, which can differ in case from the looked-up
            // path.
            m_applicationInstances[application.Location] = application;

            // A process Id is registered once; a repeated open event for the same Id keeps the
            // existing node.
            if (!m_applicationProcesses.TryGetValue(process.Id, out var processModel))
            {
                m_applicationProcesses[process.Id] = FindOrCreateProcess(process, application);
            }

            if (m_mainViewModel.SettingsModel.RankedModeActive)
            {
                // The rule name combines a fixed prefix, the escaped application name and a hash
                // of the full path, so two programs with the same name in different folders get
                // different rule names.
                FirewallController.AddFirewallRule(new FirewallRule(StringDecoder.GetString(1451458483) + EscapeFilterName(application.Name) + StringDecoder.GetString(1451458469) + Hash(application.Location), application.Location)
                {
                    Direction = FirewallDirection.Out,
                    Action = FirewallAction.Block
                });
            }
        }

        /// <summary>
        /// Unregisters a closed process and removes its application when that was the last process.
        /// </summary>
        private void OnProcessClosed(Process process)
        {
            // Processes that were skipped on open, such as those with no readable path, are not in
            // the map and end here.
            if (!m_applicationProcesses.TryGetValue(process.Id, out var processModel))
            {
                return;
            }

            var parent = processModel.Parent;
            if (!(parent is ApplicationItem application))
            {
                return;
            }

            Dispatcher.Invoke(() => application.RemoveChild(processModel));
            m_applicationProcesses.Remove(process.Id);

            // Any remaining processes keep the application in the list.
            if (application.Children.Count != 0)
            {
                return;
            }

            Dispatcher.Invoke(() => Children.Remove(application));
            m_applicationInstances.Remove(application.Location);
        }

        private void OnProcessDownload(TcpIpTraceData args)
        {
            // Traffic from processes that were never registered is ignored.
            if (!m_applicationProcesses.TryGetValue(args.ProcessID, out var processModel))
            {
                return;
            }

            // The byte count is added on the dispatcher thread, where the tree is changed.
            Dispatcher.Invoke(() => processModel.AddDownloadSpeed(args.size));
        }

        private void OnProcessUpload(TcpIpSendTraceData args)
        {
            if (!m_applicationProcesses.TryGetValue(args.ProcessID, out var processModel))
            {
                return;
            }

            Dispatcher.Invoke(() => processModel.AddUploadSpeed(args.size));
        }
              
        // FNV-1a hash
        private static uint Hash(string value)
        {
            // A null value hashes to 0; an empty string returns the starting value 2166136261
            // unchanged.
            uint hash = 0;

            if (value != null)
            {
                hash = 2166136261;

                for (int i = 0; i < value.Length; i += 1)
                {
                    // Each character is XORed in before the multiply; in an unchecked context the
                    // product keeps only its low 32 bits. Example: "a" gives 0x811C9DC5 ^ 0x61 =
                    // 0x811C9DA4, then times 16777619 gives 0xE40C292C.
                    hash = (value[i] ^ hash) * 16777619;
                }
            }

            return hash;
        }

        /// <summary>
        /// Returns a copy of the name where each listed character is replaced by one fixed
        /// replacement string, so "App (x86)" becomes "App " plus the replacement, "x86" and the
        /// replacement again; other characters pass through unchanged.
        /// </summary>
        private static string EscapeFilterName(string s)
        {
            var sb = new StringBuilder();

            foreach (var ch in s)
            {
                if (!InvalidCharacters.Contains(ch))
                {
                    sb.Append(ch);
                }
                else
                {
                    sb.Append(StringDecoder.GetString(1451456761));
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// One application in the list; its children are the running processes of that executable, and
    /// its speeds are the sums of theirs.
    /// </summary>
    public sealed class ApplicationItem : SpeedNode
    {
        private bool m_pinned;
        private bool m_boost;
        private PriorityLevel m_priority = PriorityLevel.Normal;
        /// <summary>
        /// Priority is the level the user asked for, PriorityActive the level currently in effect;
        /// the two start equal.
        /// </summary>
        private PriorityLevel m_priorityActive = PriorityLevel.Normal;

        private readonly string m_name;
        private readonly string m_location;
        private readonly BitmapSource m_icon;

        private readonly RelayCommand m_refreshPinsCommand;

        public ApplicationItem(string name, string location)
        {
            m_name = name;
            m_location = location;

            // The icon is loaded once from the executable path when the item is created.
            m_icon = ProcessUtils.GetFileIcon(location);
            Boost = false;
            m_refreshPinsCommand = new RelayCommand(null, RefreshPins);
        }

        public string Name => m_name;

        public string Location => m_location;

        public BitmapSource Icon => m_icon;

        public RelayCommand RefreshPinsCommand => m_refreshPinsCommand;

        /// <summary>
        /// Re-applies the pinned-first ordering on the owning list after a pin change; it does
        /// nothing while the item has no ApplicationList parent.
        /// </summary>
        private void RefreshPins(object obj)
        {
            if (!(Parent is ApplicationList applicationList)) return;
            applicationList.ResortApplications();
        }

        public bool Pinned
        {
            get => m_pinned;
            set => SetProperty(ref m_pinned, value, StringDecoder.GetString(1451454890));
        }

        public bool Boost
        {
            get => m_boost;
            set => SetProperty(ref m_boost, value, StringDecoder.GetString(1451454879));
        }

        public PriorityLevel Priority
        {
            get => m_priority;
            // After storing the new level, the parent list refreshes the settings speeds; an item
            // that is not under an ApplicationList skips that step.
            set { SetProperty(ref m_priority, value, StringDecoder.GetString(1451454867)); (Parent as ApplicationList)?.SaveSettings(); }
        }

        public PriorityLevel PriorityActive
        {
            get => m_priorityActive;
            set => SetProperty(ref m_priorityActive, value, StringDecoder.GetString(1451454850));
        }

        /// <summary>
        /// True while a requested priority has not yet taken effect.
        /// </summary>
        public bool PriorityChanged => m_priority != m_priorityActive;

        public IEnumerable<ManagedProcess> Processes => Children.OfType<ManagedProcess>();

        /// <summary>
        /// The child for the process's Id, added when there is none yet.
        /// </summary>
        public ManagedProcess FindOrCreateProcess(Process process)
        {
            // A linear search over the children; processes with the same Id are reused, not
            // duplicated.
            var managedProcess = Processes.FirstOrDefault(x => x.Id == process.Id);
            if (managedProcess == null)
            {
                managedProcess = new ManagedProcess(process.Id);
                Children.Add(managedProcess);
            }

            return managedProcess;
        }

        /// <summary>
        /// With no processes both sums are 0.
        /// </summary>
        public override double DownloadSpeed => Processes.Sum(x => x.DownloadSpeed);
        public override double UploadSpeed => Processes.Sum(x => x.UploadSpeed);
    }

    /// <summary>
    /// Turns an integer count into that many copies of a fixed indent string.
    /// </summary>
    public sealed class IndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-integer value, including null, yields an empty string; zero or a negative
            // count also yields empty, as the loop does not run.
            if (!(value is int count))
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            for (int j = 0; j < count; j++)
            {
                sb.Append(StringDecoder.GetString(1451457302));
            }

            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way converter: values typed into the target are never written back.
            return Binding.DoNothing;
        }
    }
}
