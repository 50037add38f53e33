using System;
using System.Collections;
using System.IO;

namespace Brivivio.DAL
{
    public sealed class TxpDBConnPool
    {
        private const int cMaxConnsCreated = 10;
        public   Hashtable Conns;
        public   ArrayList ConnsCreated;
        private  TxpDBConnection MainCx;

        public TxpDBConnPool()
        {
            this.Conns         = new Hashtable();
            this.ConnsCreated  = new ArrayList();
            LoadDBConnData();
        }


        private void LoadDBConnData()
        {
            DirectoryInfo        vDirInfo = new DirectoryInfo(Foundation.xpApp.PathDBConnections);

            if (!vDirInfo.Exists)
                return;

            FileInfo[]           vFileInfo;

            vFileInfo  = vDirInfo.GetFiles();

            foreach( FileInfo fi in vFileInfo )
            {
                LoadDBConnectionFromConfig(fi.FullName, fi.Name);                
            }
        }



        private void LoadDBConnectionFromConfig( string FullFileName, string JustFileName)
        {
            // Create New connection to the database
            TxpDBConnection vDBConn = CreateNewConnection(FullFileName, JustFileName);
                        
            if ( vDBConn != null && !this.Conns.ContainsKey(vDBConn.Name.ToLower()))
                this.Conns.Add(vDBConn.Name.ToLower(), vDBConn);
        }


        public TxpDBConnection CreateNewConnection(string FullFileName, string JustFileName)
        {
            string vStrings  = Brivivio.Foundation.xpString.ReadStringFromFile(FullFileName);

            // Text not starting with "DBMS=" is taken as encrypted and decrypted; a plain file is
            // encrypted in place, but this load still uses the text as read.
            if (!vStrings.StartsWith("DBMS="))
                vStrings = Brivivio.Foundation.xpCrypt.DecryptString(vStrings);                
            else
                if (vStrings != "")
                    Brivivio.Foundation.xpCrypt.EncryptFile(null, FullFileName);

            // The first ';'-separated item must be DBMS=<name>; the switch below matches only the
            // <name> part.
            string vConn       = Brivivio.Foundation.xpString.GetToken(ref vStrings, "", ";");

            Brivivio.Foundation.xpString.GetToken(ref vConn, "", "=");
        
            TxpDBConnection vDBConn = null;
            // Any other DBMS value returns null, and the file is skipped.
            switch ( vConn )
            {
                case "SQLServer":
                    vDBConn =  new TxpDBConnSQLServer( vStrings );
                    vDBConn.Name = Brivivio.Foundation.xpString.GetToken(ref (JustFileName), "", ".");
                    // The first recognised file becomes the main connection; GetFiles returns
                    // files in no guaranteed order.
                    if( MainCx == null )
                        MainCx = vDBConn;
                    break;

                case "Oracle":
                    vDBConn =  new TxpDBConnOracle( vStrings );
                    vDBConn.Name = Brivivio.Foundation.xpString.GetToken(ref (JustFileName), "", ".");
                    if( MainCx == null )
                      MainCx = vDBConn;
                    break;

                case "ODBC":
                    vDBConn =  new TxpDBConnODBC( vStrings);
                    vDBConn.Name = Brivivio.Foundation.xpString.GetToken(ref (JustFileName), "", ".");
                    if( MainCx == null )
                        MainCx = vDBConn;
                    break;
            }

            return vDBConn;
        }

        public string GetDBMSFor(string aCxName)
        {
            TxpDBConnection cx = (TxpDBConnection)this.Conns[aCxName.ToLower()];            
            
            if ( cx != null )
                return cx.DBMS;
            else
                return "";    
        }

        /*
         * 
         * Buscar en la lista de DBConnectoir Holders 
         * */

        public TxpDBConnection GetDBConnectionWithName(string aCxName)
        {
            TxpDBConnectionHolder vDBCxHolder;
            
            // An unknown name gives null here, which the holder constructor cannot accept.
            TxpDBConnection vDBConn = (TxpDBConnection)this.Conns[aCxName.ToLower()];

            // Below ten holders every call gets its own new connection; from then on a holder with
            // this name is shared, and the sorted inventory makes it the least-used one.
            if (this.ConnsCreated.Count < cMaxConnsCreated )
                vDBCxHolder = new TxpDBConnectionHolder( this.ConnsCreated, vDBConn );
            else
            {
                vDBCxHolder = FindConnsCreated(aCxName);
                if (vDBCxHolder != null) 
                    vDBCxHolder.IncNoOfCli();
                else 
                    vDBCxHolder = new TxpDBConnectionHolder(this.ConnsCreated, vDBConn);
            }
            // The holder's connection is new, so it takes the name that FindConnsCreated looks for.
            vDBCxHolder.Cx.Name = vDBConn.Name;

            return vDBCxHolder.Cx;
        }

        private TxpDBConnectionHolder FindConnsCreated(string aCxName)
        {
            for( int i=0; i < this.ConnsCreated.Count; i++)
            {
                // Case-insensitive match on Name, like the lower-cased lookup in Conns.
                if (String.Equals(((TxpDBConnectionHolder)this.ConnsCreated[i]).Cx.Name, aCxName, StringComparison.OrdinalIgnoreCase))
                    return (TxpDBConnectionHolder)this.ConnsCreated[i];
            }

            return null;
        }
        
        public TxpDBConnection GetDBConnectionWithNameFromInventory(string aCxName)
        {
            TxpDBConnection vDBConn = (TxpDBConnection)this.Conns[aCxName.ToLower()];

            if ( vDBConn != null )            
                return vDBConn;
            
            return null;
        }

        public TxpDBConnection MainDBCx
        { 
            get{ return MainCx; }
        }




    }
}
