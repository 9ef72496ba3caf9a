/*
 * Defines a local SQLite schema through sqlite-net and offers three operations on the database
 * file at Setting_variabel.dbPath. Each nested class marked with Table maps to one table, its
 * public properties become columns, and the property marked PrimaryKey becomes the key. The
 * constructor creates the tables, HapusDB drops them, and AmbilHistory prints HistoryChat rows to
 * the console. Each operation opens its own connection and closes it before returning, so no
 * connection is shared between calls. After HapusDB, constructing Database_Total again is what
 * recreates the dropped tables.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using SQLite;
using WelveTo;

namespace ChatClient
{
    public class Database_Total
    {
        /// <summary>
        /// CreateTable only creates a table that is missing and adds columns for new properties to
        /// one that exists, so running this on every start keeps stored rows.
        /// </summary>
        public Database_Total()
        {
            // The false argument turns off sqlite-net's storing of DateTime as ticks, so the
            // DateTime columns are written as text; all three connections here pass the same
            // value, so reads and writes agree.
            using (SQLiteConnection conn = new SQLiteConnection(Setting_variabel.dbPath,false))
            {
                conn.CreateTable<HistoryChat>();
                conn.CreateTable<MasterPengguna>();
                conn.CreateTable<MasterTeman>();
                conn.CreateTable<MasterDaftarPengguna>();
                conn.CreateTable<PublicAccount>();
                conn.CreateTable<PublicAccountCustService>();
                conn.CreateTable<MasterGrup>();
                conn.CreateTable<ACP>();
                conn.CreateTable<Approval>();

                //BUAT FILE DATABASE MENJADI HIDDEN
                try
                {
                    FileInfo fi = new FileInfo(Setting_variabel.dbPath);
                    // Assigning Attributes replaces every existing flag with Hidden alone, so a
                    // ReadOnly or Archive flag on the file is cleared.
                    fi.Attributes = FileAttributes.Hidden;
                }
                catch (Exception)
                {
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Drops each listed table together with its rows; sqlite-net issues DROP TABLE IF EXISTS,
        /// so a second call does not throw.
        /// </summary>
        public void HapusDB()
        {
            using (SQLiteConnection conn = new SQLiteConnection(Setting_variabel.dbPath,false))
            {
                conn.DropTable<HistoryChat>();
                conn.DropTable<MasterPengguna>();
                conn.DropTable<MasterTeman>();
                conn.DropTable<PublicAccount>();
                conn.DropTable<PublicAccountCustService>();
                conn.DropTable<MasterGrup>();
                conn.DropTable<ACP>();
                conn.DropTable<Approval>();
                conn.Close();
            }
        }

        /// <summary>
        /// Loads every HistoryChat row with one query and writes three fields of each to the
        /// console; nothing is returned.
        /// </summary>
        public void AmbilHistory()
        {
            using (SQLiteConnection conn = new SQLiteConnection(Setting_variabel.dbPath,false))
            {
                // Query<T> builds each row through HistoryChat's parameterless constructor; an
                // empty table gives an empty list and nothing is printed.
                List<HistoryChat> listHistory = conn.Query<HistoryChat>("SELECT * from HistoryChat");
                foreach (HistoryChat hc in listHistory)
                {
                    // Each row has its own try, so an exception on one row prints its message and
                    // stack trace and the loop moves on. A null field prints as its label alone,
                    // e.g. "pesan:", because concatenation treats null as empty.
                    try
                    {
                        Console.WriteLine("KodeChat:" + hc.KodeChat);
                        Console.WriteLine("pesan:" + hc.Pesan);
                        Console.WriteLine("DestinationID:" + hc.DestinationID);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message + " " + ex.StackTrace);
                    }
                }
                conn.Close();
            }
        }


        /// <summary>
        /// One row per chat message keyed by KodeChat; a plain Insert with a KodeChat already
        /// stored fails on the primary-key constraint.
        /// </summary>
        [Table("HistoryChat")]
        public class HistoryChat
        {
            [PrimaryKey]
            public String KodeChat { get; set; }
            public String SourceID { get; set; }
            public String DestinationID { get; set; }

            public String Pesan { get; set; }
            public String Status { get; set; }

            /// <summary>
            /// These DateTime columns are non-nullable, so an unset value is stored as
            /// DateTime.MinValue; CreateDateText is a separate string column that this class does
            /// not keep in step with CreateDate.
            /// </summary>
            public DateTime DeliveredTime { get; set; }
            public DateTime ReadTime { get; set; }
            public DateTime CreateDate { get; set; }
            public String CreateDateText { get; set; }


            public String KodeIMG { get; set; }
            public String Caption { get; set; }
            public String KodeFILE { get; set; }
            public String Ekstensi { get; set; }

            public String KodeCompany { get; set; }
            public String KodeGrup { get; set; }
            public String KodePrivat { get; set; }
            public String AksiP2P { get; set; }

            public String Path { get; set; }
            public String PathFinal { get; set; }

            public int Progress { get; set; }
            public String StatusProgres { get; set; }

            /// <summary>
            /// sqlite-net maps public properties, not fields, so this field and the two like it
            /// below reach the table only through IsClickedAksi, IsFinishedDownload and IsRead.
            /// </summary>
            public bool _IsClickedAksi = false;
            public bool IsClickedAksi
            {
                get { return this._IsClickedAksi; }
                set
                {
                    if (this._IsClickedAksi != value)
                    {
                        this._IsClickedAksi = value;
                    }
                }
            }

            public bool _IsFinishedDownload = false;
            public bool IsFinishedDownload
            {
                get { return this._IsFinishedDownload; }
                set
                {
                    if (this._IsFinishedDownload != value)
                    {
                        this._IsFinishedDownload = value;
                    }
                }
            }

            /// <summary>
            /// Like the other bool properties, this is stored as an integer column, 0 or 1.
            /// </summary>
            public bool IsSenderP2P { get; set; }

            public bool _IsRead = false;
            public bool IsRead
            {
                get { return this._IsRead; }
                set
                {
                    if (this._IsRead != value)
                    {
                        this._IsRead = value;
                    }
                }
            }


            public String Tipe { get; set; }
            public String Nama { get; set; }

            public HistoryChat()
            {

            }
        }

        /// <summary>
        /// Keyed by UserID; Latitude and Longitude are non-nullable Double columns, so an unset
        /// location reads back as 0 and 0.
        /// </summary>
        [Table("MasterPengguna")]
        public class MasterPengguna
        {
            [PrimaryKey]
            public String UserID { get; set; }
            public String Email { get; set; }
            public String Password { get; set; }
            public String Nama { get; set; }
            public String StatusProfil { get; set; }
            public String Foto { get; set; }


            public String Gender { get; set; }
            public String Alamat { get; set; }
            public Double Latitude { get; set; }
            public Double Longitude { get; set; }
            public String Pendidikan { get; set; }
            public String Pekerjaan { get; set; }

            public MasterPengguna()
            {

            }
        }

        /// <summary>
        /// The columns of MasterPengguna minus Password, Pendidikan and Pekerjaan, in a table of
        /// its own, also keyed by UserID.
        /// </summary>
        [Table("MasterTeman")]
        public class MasterTeman
        {
            [PrimaryKey]
            public String UserID { get; set; }
            public String Email { get; set; }
            public String Nama { get; set; }
            public String StatusProfil { get; set; }
            public String Foto { get; set; }


            public String Gender { get; set; }
            public String Alamat { get; set; }
            public Double Latitude { get; set; }
            public Double Longitude { get; set; }



            public MasterTeman()
            {


            }
        }


        /// <summary>
        /// Same columns as MasterTeman but a separate table, so one UserID can be stored in both.
        /// </summary>
        [Table("MasterDaftarPengguna")]
        public class MasterDaftarPengguna
        {
            [PrimaryKey]
            public String UserID { get; set; }
            public String Email { get; set; }
            public String Nama { get; set; }
            public String StatusProfil { get; set; }
            public String Foto { get; set; }


            public String Gender { get; set; }
            public String Alamat { get; set; }
            public Double Latitude { get; set; }
            public Double Longitude { get; set; }



            public MasterDaftarPengguna()
            {

            }
        }


        /// <summary>
        /// Keyed by KodeAccount; JumlahCustService is an Int32 column that reads back 0 when never
        /// set.
        /// </summary>
        [Table("PublicAccount")]
        public class PublicAccount
        {
            [PrimaryKey]
            public String KodeAccount { get; set; }
            public String NamaAccount { get; set; }
            public String KodeCompany { get; set; }
            public String OwnerID { get; set; }
            public String Foto { get; set; }

            public Int32 JumlahCustService { get; set; }
        }

        /// <summary>
        /// The only column is the key, so each KodeCompany can be stored at most once.
        /// </summary>
        [Table("PublicAccountCustService")]
        public class PublicAccountCustService
        {
            [PrimaryKey]
            public String KodeCompany { get; set; }
        }

        [Table("MasterGrup")]
        public class MasterGrup
        {
            [PrimaryKey]
            public String KodeGrup { get; set; }
            public String NamaGrup { get; set; }
            public String Deskripsi { get; set; }
            public String Foto { get; set; }
            public String OwnerID { get; set; }
        }

        /// <summary>
        /// Keyed by KodeACP; like Approval, it keeps its creation time only as the string
        /// CreateDateText, not as a DateTime column.
        /// </summary>
        [Table("ACP")]
        public class ACP
        {
            [PrimaryKey]
            public String KodeACP { get; set; }
            public String SourceID { get; set; }
            public String DestinationID { get; set; }
            public String Tipe { get; set; }
            public String Deskripsi { get; set; }
            public String Paket { get; set; }
            public String Status { get; set; }
            public String CreateDateText { get; set; }
            public String Aksi { get; set; }
        }


        /// <summary>
        /// Keyed by KodeApproval; AuthorizedDate is also a string column, so any ordering or
        /// comparison on it in SQL is textual.
        /// </summary>
        [Table("Approval")]
        public class Approval
        {
            [PrimaryKey]
            public String KodeApproval { get; set; }
            public String Kodenota { get; set; }
            public String SourceID { get; set; }
            public String DestinationID { get; set; }
            public String Modul { get; set; }
            public String Message { get; set; }
            public String GroupToAuthorize { get; set; }
            public String AuthorizedBy { get; set; }
            public String AuthorizedDate { get; set; }
            public String CreateDateText { get; set; }
            public String CreateBy { get; set; }
            public String Keterangan { get; set; }
            public String Aksi { get; set; }

        }

    }
}
