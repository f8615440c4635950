/*
 * A single shared instance that records slow-sync plans, schedules, dates and errors for Outlook
 * folders, keyed by each folder's OutlookId. It keeps no data of its own except one flag; every
 * method forwards to the Database given to Initialize. Each database call runs under one lock, so
 * calls from several threads are done one at a time. Initialize must run before any other method,
 * because m_database is null until then.
 */
using System;
using System.Data.SQLite;
using Zaltavex.GarviTra.Log;
using Zaltavex.OutlookConnectorObjects.Objects;


namespace Zaltavex.OutlookConnectorStorage.Settings {
	public class SynchronizationDriver {
		readonly Object m_locker = new Object( );
		Database m_database;

		private SynchronizationDriver( ) {
		}

		/// <summary>
		/// Holds the only instance, built by the private constructor when the static field is
		/// initialised.
		/// </summary>
		class Nested {
			internal static readonly SynchronizationDriver instance = new SynchronizationDriver();
		}

		public static SynchronizationDriver Instance {
			get {
				return Nested.instance;
			}
		}

		protected Object Locker {
			get {
				return this.m_locker;
			}
		}

		/// <summary>
		/// Kept only in memory and read or written without the lock, unlike the values kept in the
		/// database.
		/// </summary>
		public bool NextSyncIsSlowSync {
			get;
			set;
		}

		public void EstablishSyncPlan( Folder folder ) {
			lock ( Locker ) {
				this.m_database.EstablishSlowSyncPlan( folder.OutlookId );
			}
		}

		public bool IsSlowSyncPlanned( Folder folder ) {
			lock ( Locker ) {
				return this.m_database.SlowSyncIsPlanned( folder.OutlookId );
			}
		}

		public void ScheduleSlowSync( Folder folder ) {
			lock ( Locker ) {
				this.m_database.SlowSyncSchedule( folder.OutlookId );
			}
		}

		public void DismissSlowSync( Folder folder ) {
			lock ( Locker ) {
				this.m_database.DismissSlowSync( folder.OutlookId );
			}
		}

		public DateTime GetLastSlowSyncDate( Folder folder ) {
			lock ( Locker ) {
				return this.m_database.SlowSyncLastDate( folder.OutlookId );
			}
		}

		public void SetLastSlowSyncDate( Folder folder, DateTime dateTime ) {
			lock ( Locker ) {
				this.m_database.SlowSyncDateSet( folder.OutlookId, dateTime );
			}
		}

		public int LastSlowSyncError() {
			lock ( Locker ) {
				return this.m_database.SlowSyncLastError();
			}
		}

		public void SetLastSlowSyncError( int error ) {
			lock ( Locker ) {
				this.m_database.SlowSyncLastErrorSet( error );
			}
		}

		/// <summary>
		/// Swapping the database under the same lock means no forwarded call runs while the
		/// reference is being replaced.
		/// </summary>
		public void Initialize( Database database ) {
			lock ( Locker ) {
				this.m_database = database;
			}
		}
	}
}
