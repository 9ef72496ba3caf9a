/*
 * Shows a file-transfer window for one remote peer. The constructor binds a folder list read from
 * a fixed local path and stores the peer's client, name, endpoint and id. When a remote client is
 * set, it also asks the peer for its directory listing. folder_Expanded loads a tree node's
 * subfolders only when the node is first expanded.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using MahApps.Metro.Controls;
using WelveTo.p2p;
using System.Collections.Generic;
using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using WelveTo.Model.direktori;

namespace WelveTo
{
    /// <summary>
    /// Interaction logic for Window_FileTransfer.xaml
    /// </summary>
    public partial class Window_FileTransfer : MetroWindow
    {
        //INFORMASI KONEKSI
        public Client client;
        public string Name;
        public IPEndPoint RemoteEP;
        public Int64 ID;

        public Window_FileTransfer(Client _client, string _Name, IPEndPoint _RemoteEP, Int64 _ID)
        {
            InitializeComponent();

            ItemProvider provider = new ItemProvider();
            // The local list always starts from C:\tmp, whatever peer the window is for.
            List<Item> items = provider.GetItems(@"C:\tmp");
            foldersItem.ItemsSource = items;

            client = _client;
            Name = _Name;
            RemoteEP = _RemoteEP;
            ID = _ID;

            if (Setting_variabel.ClientRemote!=null)
            {
                // Passes the local client's id, the peer id and "REQ". When
                // Setting_variabel.ClientRemote is null, no request is sent.
                Setting_variabel.ClientRemote.KirimReqAmbilDirektory(client.LocalClientInfo.ID,ID,"REQ");
            }
        }
        private void foldersItem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// A null placeholder child that marks a folder whose subfolders have not been loaded yet.
        /// </summary>
        private object dummyNode = null;

        private void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;

            // Loads a node only while its sole child is the placeholder. A node that has been
            // expanded before keeps its loaded children.
            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                item.Items.Clear();

                try
                {
                    foreach (string s in System.IO.Directory.GetDirectories(item.Tag.ToString()))
                    {
                        TreeViewItem subitem = new TreeViewItem();
                        // Shows only the last path segment, so "C:\tmp\docs" becomes "docs".
                        subitem.Header = s.Substring(s.LastIndexOf("\\") + 1);
                        subitem.Tag = s;
                        subitem.FontWeight = FontWeights.Normal;
                        // Each subfolder gets its own placeholder and handler, so deeper levels
                        // also load one level per expansion.
                        subitem.Items.Add(dummyNode);
                        subitem.Expanded += new RoutedEventHandler(folder_Expanded);
                        item.Items.Add(subitem);
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
