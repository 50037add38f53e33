// Stand-in for Microsoft.SqlServer.DTSPkg80, the interop of SQL Server 2000 Data Transformation
// Services (a COM engine that only runs on Windows with SQL Server 2000 tools). It holds exactly
// the members 003's TxpDTSLoader.cs uses. A package can be built (connections, steps, tasks,
// transformations), but Execute has no engine to run it on: it reports through the advised
// PackageEvents sinks that DTS is not available on this host, and ends.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.SqlServer.DTSPkg80
{
	public enum DTSPackagePriorityClass { DTSPriorityClass_Low = 1, DTSPriorityClass_Normal = 2, DTSPriorityClass_High = 3 }
	public enum DTSLineageOptions { DTSLineage_None = 0 }
	public enum DTSIsolationLevel { DTSIsoLevel_ReadCommitted = 4096 }
	public enum DTSRepositoryMetadataOptions { DTSReposMetadata_Default = 0 }
	public enum DTSSQLServerStorageFlags { DTSSQLStgFlag_Default = 0 }
	public enum DTSPackageType { DTSPkgType_Default = 0 }
	public enum DTSFastLoadOptions { DTSFastLoad_KeepNulls = 1 }
	public enum DTSForceMode { DTSForceMode_Default = 0 }
	public enum DTSStepExecStatus { DTSStepExecStat_Waiting = 1, DTSStepExecStat_Completed = 4 }
	public enum DTSStepRelativePriority { DTSStepRelativePriority_Normal = 3 }

	/// <summary>Events a package raises while it runs; a sink is advised through the connection point.</summary>
	public interface PackageEvents
	{
		void OnStart(string EventSource);
		void OnQueryCancel(string EventSource, ref bool pbCancel);
		void OnProgress(string EventSource, string ProgressDescription, int PercentComplete, int ProgressCountLow, int ProgressCountHigh);
		void OnError(string EventSource, int ErrorCode, string Source, string Description, string HelpFile, int HelpContext, string IDofInterfaceWithError, ref bool pbCancel);
		void OnFinish(string EventSource);
	}

	/// <summary>Marker of the DTS standard objects.</summary>
	public interface IDTSStdObject
	{
	}

	public class OleDBProperty
	{
		public string Name;
		public object Value;
	}

	public class OleDBProperties
	{
		private Hashtable props = new Hashtable();

		public OleDBProperty Item(string aName)
		{
			OleDBProperty p = (OleDBProperty)props[aName];
			if (p == null)
			{
				p = new OleDBProperty();
				p.Name = aName;
				props[aName] = p;
			}
			return p;
		}
	}

	public class Connection
	{
		public string ProviderID;
		public string Name;
		public int ID;
		public bool Reusable;
		public bool ConnectImmediate;
		public int ConnectionTimeout;
		public bool UseTrustedConnection;
		public bool UseDSL;
		public string DataSource;
		public string UserID;
		public string Password;
		public string Catalog;
		public OleDBProperties ConnectionProperties = new OleDBProperties();
	}

	public class Step
	{
		public string Name;
		public string Description;
		public DTSStepExecStatus ExecutionStatus;
		public string TaskName;
		public bool CommitSuccess;
		public bool RollbackFailure;
		public string ScriptLanguage;
		public bool AddGlobalVariables;
		public DTSStepRelativePriority RelativePriority;
		public bool CloseConnection;
		public bool ExecuteInMainThread;
		public bool IsPackageDSORowset;
		public bool JoinTransactionIfPresent;
		public bool DisableStep;
	}

	public class Transformation
	{
		public string TransformServerID;
		public string Name;
		public int TransformFlags;
		public DTSForceMode ForceSourceBlobsBuffered;
		public bool ForceBlobsInMemory;
		public int InMemoryBlobSize;
	}

	public class DataPumpTask
	{
		public string Name;
		public string Description;
		public int SourceConnectionID;
		public string SourceSQLStatement;
		public string SourceObjectName;
		public int DestinationConnectionID;
		public string DestinationObjectName;
		public int ProgressRowCount;
		public int MaximumErrorCount;
		public int FetchBufferSize;
		public bool UseFastLoad;
		public int InsertCommitSize;
		public string ExceptionFileColumnDelimiter;
		public string ExceptionFileRowDelimiter;
		public bool AllowIdentityInserts;
		public string FirstRow;
		public string LastRow;
		public DTSFastLoadOptions FastLoadOptions;
		public Transformations Transformations = new Transformations();
	}

	public class Task
	{
		public string TaskType;
		/// <summary>The task's own object: a DataPumpTask for "DTSDataPumpTask", else null.</summary>
		public object CustomTask;
	}

	/// <summary>A named collection: New makes an item, Add puts it in the package.</summary>
	public class DTSCollection<T>
	{
		protected ArrayList items = new ArrayList();

		public void Add(T aItem)
		{
			items.Add(aItem);
		}

		public int Count
		{
			get { return items.Count; }
		}
	}

	public class Connections : DTSCollection<Connection>
	{
		public Connection New(string aProviderID)
		{
			Connection c = new Connection();
			c.ProviderID = aProviderID;
			return c;
		}
	}

	public class Steps : DTSCollection<Step>
	{
		public Step New()
		{
			return new Step();
		}
	}

	public class Tasks : DTSCollection<Task>
	{
		public Task New(string aTaskType)
		{
			Task t = new Task();
			t.TaskType = aTaskType;
			if (aTaskType == "DTSDataPumpTask")
				t.CustomTask = new DataPumpTask();
			return t;
		}
	}

	public class Transformations : DTSCollection<Transformation>
	{
		public Transformation New(string aTransformServerID)
		{
			Transformation t = new Transformation();
			t.TransformServerID = aTransformServerID;
			return t;
		}
	}

	/// <summary>The DTS package: its settings, collections and event connection point.</summary>
	public class Package2Class : UCOMIConnectionPointContainer, UCOMIConnectionPoint
	{
		public const int ErrorNotAvailable = unchecked((int)0x80040005);

		public string Name;
		public bool WriteCompletionStatusToNTEventLog;
		public bool FailOnError;
		public DTSPackagePriorityClass PackagePriorityClass;
		public int MaxConcurrentSteps;
		public DTSLineageOptions LineageOptions;
		public bool UseTransaction;
		public DTSIsolationLevel TransactionIsolationLevel;
		public bool AutoCommitTransaction;
		public DTSRepositoryMetadataOptions RepositoryMetadataOptions;
		public bool UseOLEDBServiceComponents;
		public bool LogToSQLServer;
		public DTSSQLServerStorageFlags LogServerFlags;
		public bool FailPackageOnLogFailure;
		public bool ExplicitGlobalVariables;
		public DTSPackageType PackageType;

		public Tasks Tasks = new Tasks();
		public Steps Steps = new Steps();
		public Connections Connections = new Connections();

		private Hashtable sinks = new Hashtable();
		private int nextCookie = 1;

		/// <summary>Runs the package: there is no DTS engine here, so every advised sink hears
		/// OnStart, an OnError telling so, and OnFinish.</summary>
		public void Execute()
		{
			foreach (PackageEvents sink in new ArrayList(sinks.Values))
			{
				bool cancel = false;
				sink.OnStart(Name);
				sink.OnError(Name, ErrorNotAvailable, "Microsoft.SqlServer.DTSPkg80",
					"DTS (SQL Server 2000 Data Transformation Services) is not available on this host; package '"
					+ Name + "' with " + Steps.Count + " step(s) was not run.", "", 0, "", ref cancel);
				sink.OnFinish(Name);
			}
		}

		public void UnInitialize()
		{
			sinks.Clear();
		}

		#region connection point (PackageEvents only)
		/// <summary>
		/// Throws; a COM connection point container hands back an enumerator of its points here.
		/// </summary>
		public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gives this object for any interface id, whereas COM's FindConnectionPoint returns
		/// CONNECT_E_NOCONNECTION for an interface it has no point for.
		/// </summary>
		public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
		{
			ppCP = this;
		}

		public void GetConnectionInterface(out Guid pIID)
		{
			pIID = typeof(PackageEvents).GUID;
		}

		public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC)
		{
			ppCPC = this;
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			// A sink that lacks PackageEvents fails here with InvalidCastException, where COM's
			// Advise returns CONNECT_E_CANNOTCONNECT.
			PackageEvents sink = (PackageEvents)pUnkSink;
			pdwCookie = nextCookie++;
			sinks[pdwCookie] = sink;
		}

		public void Unadvise(int dwCookie)
		{
			sinks.Remove(dwCookie);
		}

		public void EnumConnections(out UCOMIEnumConnections ppEnum)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
