using System;
using System.Collections;

namespace Brivivio.DAL
{
	/// <summary>
	/// Holds the Connection to the DB with a number of the clients
	/// </summary>
	public class TxpDBConnectionHolder : IDisposable
	{
		public TxpDBConnection Cx;
		public int NoOfCli = 0;
		private ArrayList Inventory;
		private TxpDBConnectionHolderComparer Comparer;
		
		/// <summary>
		/// Opens its own connection from aCx's connection string and joins the shared list; NoOfCli
		/// starts at 0 and only reuses raise it.
		/// </summary>
		public TxpDBConnectionHolder(ArrayList aInventory, TxpDBConnection aCx)
		{
			Comparer = new TxpDBConnectionHolderComparer();
			Inventory = aInventory;
			switch ( aCx.DBMS )
			{
				case "SQLServer":
					Cx =  new TxpDBConnSQLServer( aCx.ConnectionString );
					Cx.DBCxHolder = this;
					break;

				case "Oracle":
					Cx =  new TxpDBConnOracle( aCx.ConnectionString );
					Cx.DBCxHolder = this;
					break;

				case "ODBC":
					Cx =  new TxpDBConnODBC( aCx.ConnectionString);
					Cx.DBCxHolder = this;
					break;
			}
			Inventory.Add(this);
		}

		~TxpDBConnectionHolder()
		{
			Dispose();
		}
		public void IncNoOfCli()
		{
			NoOfCli++;
			// Keeps Inventory ascending by client count so lookups find the least-used holder
			// first.
			Inventory.Sort(Comparer);
		}

		public void DecNoOfCli()
		{
			NoOfCli--;
			if (this.Inventory != null)
			{
				if (Comparer == null) Comparer = new TxpDBConnectionHolderComparer();
				Inventory.Sort(Comparer);
			}
			// At zero the holder leaves the list, freeing a slot under the pool's limit of ten.
			if (NoOfCli == 0) Dispose();
		}

		public void Dispose()
		{
			if (Cx != null) Cx = null;
			if (this.Inventory != null) 
			{
				this.Inventory.Remove(this);
				this.Inventory = null;
			}
		}
	}

    public class TxpDBConnectionHolderComparer : IComparer
	{
		int IComparer.Compare( Object x, Object y )  //implements IComparer
		{
			TxpDBConnectionHolder orderX = x as TxpDBConnectionHolder;
			TxpDBConnectionHolder orderY = y as TxpDBConnectionHolder;
			return orderX.NoOfCli- orderY.NoOfCli;
		}
	}
}
