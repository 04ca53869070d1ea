/*
 * Exercises the TFS driver against a server object obtained for a fresh collection URI in each
 * test. The constructor adds two accounts and a team project with a team and one sprint, builds
 * three work item types from shared field XML and a shared workflow, and saves a story, a child
 * task and a bug. Connect waits on an event for the driver's answer, and import and export results
 * are queued on PumpDispatcher, which the test thread drains with RunUntil until EndMonitor or the
 * save callback signals the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using ScrumTable.Common.Collections;
using ScrumTable.Common.Monitoring;
using ScrumTable.Common.Security;
using ScrumTable.Common.Threading;
using ScrumTable.DL.Data;
using ScrumTable.DL.Data.Common;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using Xunit;

namespace ScrumTable.Tests.Tfs
{
    /// <summary>
    /// The TFS driver as the program loads it, against a collection of the server stand-in that
    /// each test fills anew: a team project with a sprint, a story with a task, and a bug.
    /// </summary>
    [Collection("Working folder")]
    public class TfsDriverTests
    {
        /// <summary>
        /// Every type shares this workflow. A new item enters Active, moves from Active to Resolved
        /// to Closed, and can return from Closed to Active; the empty from value marks the initial
        /// transition.
        /// </summary>
        private const string Workflow = "<WORKFLOW><STATES><STATE value='Active'/><STATE value='Resolved'/><STATE value='Closed'/></STATES><TRANSITIONS>"
            + "<TRANSITION from='' to='Active'/><TRANSITION from='Active' to='Resolved'/><TRANSITION from='Resolved' to='Closed'/><TRANSITION from='Closed' to='Active'/>"
            + "</TRANSITIONS></WORKFLOW>";

        /// <summary>
        /// Fields all three types carry. Title is REQUIRED, which the empty-title test depends on,
        /// and Assigned To allows only the two account display names.
        /// </summary>
        private const string CommonFields = "<FIELD name='Title' refname='System.Title' type='String'><REQUIRED/></FIELD>"
            + "<FIELD name='Description' refname='System.Description' type='Html'/>"
            + "<FIELD name='Assigned To' refname='System.AssignedTo' type='String'><ALLOWEDVALUES><LISTITEM value='Jane Doe'/><LISTITEM value='John Roe'/></ALLOWEDVALUES></FIELD>"
            + "<FIELD name='Stack Rank' refname='Microsoft.VSTS.Common.StackRank' type='Double'/>";

        /// <summary>
        /// A new GUID path per test instance gives each test its own collection, so the work items
        /// one test saves are not found by another.
        /// </summary>
        private readonly Uri _collection = new Uri("http://localhost:8080/tfs/" + Guid.NewGuid().ToString("N"));
        private readonly TfsServer _server;
        private readonly Project _project;
        private readonly Node _sprint;
        private readonly WorkItem _story;
        private readonly WorkItem _task;

        public TfsDriverTests()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Every account, project and item below is added to this server object before any
            // driver connects.
            _server = TfsServer.Get(_collection);
            var jane = _server.AddAccount("Jane Doe", "jane", "EXAMPLE", "jane@example.org", "secret");
            _server.AddAccount("John Roe", "john", "EXAMPLE", "john@example.org", "secret");
            _project = _server.WorkItemStore.AddProject("Scrum");
            // Only the first account is put in the team, yet AssertLoaded expects both accounts
            // among the members.
            _server.AddTeam(_project, "Scrum Team", jane);
            // The end date of this sprint is what AssertLoaded reads back as EndTime, and the date
            // the save test changes.
            _sprint = _project.AddIteration("Sprint 1", new DateTime(2026, 12, 1), new DateTime(2026, 12, 14));
            WorkItemType storyType = _project.AddWorkItemType(Type("User Story", CommonFields + "<FIELD name='Story Points' refname='Microsoft.VSTS.Scheduling.StoryPoints' type='Double'/>"));
            WorkItemType taskType = _project.AddWorkItemType(Type("Task", CommonFields
                + "<FIELD name='Original Estimate' refname='Microsoft.VSTS.Scheduling.OriginalEstimate' type='Double'/>"
                + "<FIELD name='Priority' refname='Microsoft.VSTS.Common.Priority' type='Integer'><DEFAULT from='value' value='2'/></FIELD>"
                + "<FIELD name='Remaining Work' refname='Microsoft.VSTS.Scheduling.RemainingWork' type='Double'/>"
                + "<FIELD name='Completed Work' refname='Microsoft.VSTS.Scheduling.CompletedWork' type='Double'/>"));
            WorkItemType bugType = _project.AddWorkItemType(Type("Bug", CommonFields
                + "<FIELD name='Repro Steps' refname='Microsoft.VSTS.TCM.ReproSteps' type='Html'/>"
                + "<FIELD name='Severity' refname='Microsoft.VSTS.Common.Severity' type='String'><ALLOWEDVALUES><LISTITEM value='High'/><LISTITEM value='Low'/></ALLOWEDVALUES></FIELD>"));

            // Items are placed in the sprint by its node path; the bug below is given none.
            _story = new WorkItem(storyType) { Title = "Log in with a PIN", IterationPath = _sprint.Path };
            // Field values are set by reference name, which must match the refname attributes
            // declared in the type XML.
            _story.Fields["Microsoft.VSTS.Scheduling.StoryPoints"].Value = 5.0;
            _story.Save();
            _task = new WorkItem(taskType) { Title = "Check the PIN", IterationPath = _sprint.Path };
            _task.Fields["System.AssignedTo"].Value = "Jane Doe";
            _task.Fields["Microsoft.VSTS.Scheduling.RemainingWork"].Value = 3.0;
            // The Hierarchy-Reverse link points from the task to its parent story, and the loaded
            // task is expected in the group keyed by the story's id.
            _task.WorkItemLinks.Add(new WorkItemLink(_server.WorkItemStore.WorkItemLinkTypes.LinkTypeEnds["System.LinkTypes.Hierarchy-Reverse"], _story.Id));
            _task.Save();
            var bug = new WorkItem(bugType) { Title = "PIN shown in clear" };
            bug.Fields["Microsoft.VSTS.Common.Severity"].Value = "High";
            bug.Save();
        }

        private static string Type(string name, string fields)
        {
            // Wraps a type's fields and the shared workflow in a WITD document. The name is
            // inserted unescaped, so it must not contain a single quote.
            return "<WITD><WORKITEMTYPE name='" + name + "'><FIELDS>" + fields + "</FIELDS>" + Workflow + "</WORKITEMTYPE></WITD>";
        }

        /// <summary>
        /// Runs what the driver hands to the program's thread on the test's thread, as the view's
        /// dispatcher would, until the condition holds.
        /// </summary>
        private class PumpDispatcher : IDataSyncDispatcher
        {
            /// <summary>
            /// Holds actions handed over from the driver's threads; they run only when RunUntil
            /// takes them on the pump thread.
            /// </summary>
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
            /// <summary>
            /// Captured when the dispatcher is constructed, so the dispatcher must be created on
            /// the thread that will call RunUntil.
            /// </summary>
            private readonly int _pumpThread = Thread.CurrentThread.ManagedThreadId;

            /// <summary>
            /// Only queues the action; it runs during a later RunUntil.
            /// </summary>
            public void BeginInvoke(Action action) { _queue.Add(action); }

            public void Invoke(Action action)
            {
                // On the pump thread the action runs inline, because waiting on a queue that only
                // this thread drains would never finish.
                if (Thread.CurrentThread.ManagedThreadId == _pumpThread)
                {
                    action();
                    return;
                }
                // Any other thread blocks until the pump thread has run the action. The finally
                // sets the event even when the action throws, so the caller is always released.
                using (var done = new ManualResetEventSlim())
                {
                    _queue.Add(() => { try { action(); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public void RunUntil(Func<bool> condition)
            {
                while (!condition())
                {
                    Action action;
                    // Waits up to 20 seconds for each action, so a driver that stops answering
                    // fails the test instead of hanging it.
                    Assert.True(_queue.TryTake(out action, TimeSpan.FromSeconds(20)), "The driver did not answer.");
                    // An exception thrown by a queued action propagates out of RunUntil into the
                    // test.
                    action();
                }
            }
        }

        /// <summary>
        /// Treats only the end of the sub-progress named Project as the end of the import; all
        /// progress reports and other identifiers are ignored.
        /// </summary>
        private class EndMonitor : IDataImportMonitor
        {
            public Exception Error { get; private set; }
            public bool Ended { get; private set; }
            public void StartSubProgress(string identifier) { }
            public void ReportProgress(string identifier, byte current) { }
            public void ReportProgress(string identifier, int current, int max) { }
            public void EndSubProgress(string identifier, Exception e)
            {
                if (identifier != "Project") return;
                // The exception passed for Project becomes Error, which ConnectAndLoad asserts is
                // null.
                Error = e;
                Ended = true;
            }
        }

        private IDataContext Connect(string password, out Exception error)
        {
            DataAssembly driver = DataConnectionFactory.AvailableDataAssemblies.Single(assembly => assembly.Description == "Team Foundation Server");
            // Registers the context in LocalDriverTests' static list, which that class's next
            // Dispose closes.
            IDataContext context = Local.LocalDriverTests.Open(DataConnectionFactory.Create(driver));
            // The driver answers the connect on its own, so the test blocks on this event for up
            // to 20 seconds instead of reading the error at once.
            var connected = new ManualResetEventSlim();
            Exception connectError = null;
            context.Connection.Connect(new ConnectionInformationManager(new ConnectionInformation("jane", password)),
                result => { connectError = ((DataResult)result).Error; connected.Set(); }, _collection.ToString());
            Assert.True(connected.Wait(TimeSpan.FromSeconds(20)));
            error = connectError;
            return context;
        }

        private IDataContext ConnectAndLoad(PumpDispatcher dispatcher)
        {
            Exception error;
            IDataContext context = Connect("secret", out error);
            Assert.Null(error);
            // Set after connecting and before ImportData, so the import hands its work to this
            // dispatcher and RunUntil runs it.
            context.DataSyncDispatcher = dispatcher;
            IDataObject project = context.Storage[context.Schema.ProjectSchema].GetAll(ValueChain<string>.Empty).Single();
            var monitor = new EndMonitor();
            context.ImportData(new ValueChain<string>(project.Id), monitor);
            // Pumps the queue on this thread until EndMonitor sees the Project sub-progress end.
            dispatcher.RunUntil(() => monitor.Ended);
            Assert.Null(monitor.Error);
            return context;
        }

        private static IDictionary<string, IDataObject> ByName(IDataContext context, string schemaName)
        {
            return context.Storage[schemaName].GetAll().SelectMany(level => level.Value).ToDictionary(item => (string)item["Name"]);
        }

        [Fact]
        public void LoadingTheCollectionGivesTheProjectWithItsSprintMembersWorkItemsAndReports()
        {
            // Binding to port 0 lets the system pick a free port, which is read and then released
            // for the report server to open.
            var freePort = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((System.Net.IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            using (var reportServer = new ReportServer.ReportServerStandIn(port))
            {
                // Adds a Burndown report under the project's report folder, with one Sprint
                // parameter.
                reportServer.AddReport("/TfsReports/Scrum/Burndown", new ReportServer.ReportParameterInfo("Sprint", "Sprint", "String", "Sprint 1", "Sprint 1", "Sprint 2"));
                // These two entries give the driver the report web service URL and the Scrum
                // project's report folder, and the loaded report path is built from both.
                _server.RegistrationEntries.Add(new RegistrationEntry("Reports", new[] { new ServiceInterface("ReportWebServiceUrl", reportServer.ServiceUri.ToString()) }));
                _server.RegistrationEntries.Add(new RegistrationEntry("TeamProjects", new[] { new ServiceInterface("Scrum:ReportFolder", "/TfsReports/Scrum") }));
                // The using block keeps the report server open until AssertLoaded has finished.
                AssertLoaded(ConnectAndLoad(new PumpDispatcher()), reportServer.BaseUri);
            }
        }

        private void AssertLoaded(IDataContext context, Uri reportServer)
        {
            ScrumTableV1Schema schema = context.Schema;
            IDataObject report = ByName(context, schema.ReportSchema)["Burndown"];
            // The expected path is the base URI without its trailing slash, then a question mark,
            // then the report's server path.
            Assert.Equal(reportServer.ToString().TrimEnd('/') + "?/TfsReports/Scrum/Burndown", report["FullPath"].ToString());

            Assert.Equal("Scrum", context.Storage[schema.ProjectSchema].GetAll(ValueChain<string>.Empty).Single()["Name"]);
            IDataObject sprint = ByName(context, schema.IterationSchema).Values.Single();
            Assert.Equal("Sprint 1", sprint["Name"]);
            Assert.Equal(new DateTime(2026, 12, 14), sprint["EndTime"]);
            Assert.Equal(new[] { "Jane Doe", "John Roe" }, ByName(context, schema.MemberSchema).Keys.OrderBy(name => name));
            Assert.Equal("Scrum Team", ByName(context, schema.TeamSchema).Keys.Single());

            IDataObject story = ByName(context, schema.UserStorySchema)["Log in with a PIN"];
            Assert.Equal(5.0, story["StoryPoints"]);
            Assert.Equal("Active", story["State"]);
            // Only the task has a parent link, so the task storage holds one group, and its key
            // ends in the story's id.
            KeyValuePair<ValueChain<string>, ICollection<IDataObject>> storyTasks = context.Storage[schema.TaskSchema].GetAll().Single();
            Assert.Equal(story.Id, storyTasks.Key.Top);
            IDataObject task = storyTasks.Value.Single();
            Assert.Equal(3.0, task["RemainingWork"]);
            // Priority was never set; the 2 comes from the DEFAULT in the Task type's field XML.
            Assert.Equal(2, task.GetData<int>("Priority"));
            Assert.Equal("High", ByName(context, schema.BugSchema)["PIN shown in clear"]["Severity"]);
        }

        [Fact]
        public void ChangesAndANewTaskAreSavedToTheServerAndReadBackByANewContext()
        {
            var dispatcher = new PumpDispatcher();
            IDataContext context = ConnectAndLoad(dispatcher);
            ScrumTableV1Schema schema = context.Schema;
            IDataObject task = ByName(context, schema.TaskSchema)["Check the PIN"];
            // Active to Resolved is an allowed move in the shared workflow.
            task["State"] = "Resolved";
            task["RemainingWork"] = 0.5;
            KeyValuePair<ValueChain<string>, ICollection<IDataObject>> storyTasks = context.Storage[schema.TaskSchema].GetAll().Single();
            IDataObject newTask = context.Storage[schema.TaskSchema].Insert(storyTasks.Key);
            newTask["Name"] = "Write the help text";
            // A temporary file with any content serves as the attachment source, and its file URI
            // goes into the Uri field.
            string sketch = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllText(sketch, "sketch");
            // The attachment is inserted under the same chain as the tasks, which ends in the
            // story's id, and it is saved onto the story as checked below.
            IDataObject attachment = context.Storage[schema.AttachmentSchema].Insert(storyTasks.Key);
            attachment["Name"] = "Sketch.png";
            attachment["Uri"] = new Uri(sketch);

            ICancellableDataResult saved = null;
            context.ExportData(result => saved = (ICancellableDataResult)result);
            // The save callback also comes through the dispatcher, so the queue is pumped until it
            // sets saved.
            dispatcher.RunUntil(() => saved != null);
            Assert.True(saved.DataAccepted);

            // Reads the server's own copy of the task, so the check covers what the export wrote
            // and not the context's memory.
            WorkItem serverTask = _server.WorkItemStore.GetWorkItem(_task.Id);
            Assert.Equal("Resolved", serverTask.State);
            Assert.Equal(0.5, serverTask.Fields["Microsoft.VSTS.Scheduling.RemainingWork"].Value);
            // The new task is found by its title, since only the server assigned its id.
            WorkItem serverNewTask = _server.WorkItemStore.Query("SELECT [System.Id] FROM WorkItems WHERE [System.Title] = 'Write the help text'").Cast<WorkItem>().Single();
            // Its single link must target the story, so inserting under the story's chain produced
            // a parent link.
            Assert.Equal(_story.Id, serverNewTask.WorkItemLinks.Cast<WorkItemLink>().Single().TargetId);
            Assert.Equal("Sketch.png", _server.WorkItemStore.GetWorkItem(_story.Id).Attachments[0].Name);

            var reloadDispatcher = new PumpDispatcher();
            IDataContext reloaded = ConnectAndLoad(reloadDispatcher);
            IDictionary<string, IDataObject> tasks = ByName(reloaded, schema.TaskSchema);
            Assert.Equal("Resolved", tasks["Check the PIN"]["State"]);
            Assert.Equal(0.5, tasks["Check the PIN"]["RemainingWork"]);
            Assert.Equal("Active", tasks["Write the help text"]["State"]);
            // The story's one task group now holds the original task and the new one.
            Assert.Equal(2, reloaded.Storage[schema.TaskSchema].GetAll().Single().Value.Count);
            IDataObject reloadedAttachment = reloaded.Storage[schema.AttachmentSchema].GetAll().Single().Value.Single();
            Assert.Equal("Sketch.png", reloadedAttachment["Name"]);
            // After the reload, the attachment's Uri points to the file on the server, whose query
            // carries a FileID, and no longer to the temp file.
            Assert.Contains("FileID=", ((Uri)reloadedAttachment["Uri"]).Query);
        }

        [Fact]
        public void SprintDatesAreSavedAndAnEmptyTitleTheServerRequiresComesBackAsASyncError()
        {
            var dispatcher = new PumpDispatcher();
            IDataContext context = ConnectAndLoad(dispatcher);
            ScrumTableV1Schema schema = context.Schema;
            var errors = new List<IDataSyncError>();
            // Kept in a local and passed to GC.KeepAlive at the end, so the delegate stays
            // reachable for the whole test.
            UpdateEndEventHandler onEndUpdate = (sender, e) => errors.AddRange(e.Errors);
            context.EndUpdate += onEndUpdate;
            // One export carries two changes: a new sprint end date, and an empty Title, which the
            // type marks REQUIRED.
            ByName(context, schema.IterationSchema)["Sprint 1"]["EndTime"] = new DateTime(2026, 12, 21);
            ByName(context, schema.TaskSchema)["Check the PIN"]["Name"] = string.Empty;

            ICancellableDataResult saved = null;
            context.ExportData(result => saved = (ICancellableDataResult)result);
            dispatcher.RunUntil(() => saved != null);

            // One refused item makes the whole export report not accepted, yet the reload below
            // shows that the sprint date was still written.
            Assert.False(saved.DataAccepted);
            // The single error holds a single field error, whose reason for the refused Title is
            // Empty.
            Assert.Equal(DataSyncErrorReason.Empty, errors.Single().ErrorInfo.Single().FieldErrorReason);
            // The server kept the old title.
            Assert.Equal("Check the PIN", _server.WorkItemStore.GetWorkItem(_task.Id).Title);
            IDataContext reloaded = ConnectAndLoad(new PumpDispatcher());
            Assert.Equal(new DateTime(2026, 12, 21), ByName(reloaded, schema.IterationSchema)["Sprint 1"]["EndTime"]);

            // A new task the server refuses to create comes back with its error as well.
            errors.Clear();
            // Inserts into the story's task group, again with an empty name; errors was cleared,
            // so only this save's errors are counted.
            IDataObject newTask = context.Storage[schema.TaskSchema].Insert(context.Storage[schema.TaskSchema].GetAll().Single().Key);
            newTask["Name"] = string.Empty;
            saved = null;
            context.ExportData(result => saved = (ICancellableDataResult)result);
            dispatcher.RunUntil(() => saved != null);
            Assert.False(saved.DataAccepted);
            // IdChain ends in the new task's id, which identifies the item the server refused to
            // create.
            Assert.Equal(newTask.Id, errors.Single().IdChain.Top);
            GC.KeepAlive(onEndUpdate);
        }

        [Fact]
        public void AWrongPasswordIsRefusedByTheServer()
        {
            Exception error;
            IDataContext context = Connect("wrong", out error);

            // The server's unauthorized exception reaches the connect callback with its own type,
            // and the connection stays closed.
            Assert.IsType<TeamFoundationServerUnauthorizedException>(error);
            Assert.False(context.Connection.IsConnected);
        }
    }
}
