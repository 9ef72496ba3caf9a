/*
 * Builds in-memory trees of a folder's contents. Item carries a name and a full path.
 * DirectoryItem adds a child list and FileItem adds nothing. ItemProvider reads the file system to
 * fill these types.
 */
using Shared;
using System.Collections.Generic;
using WelveTo.p2p;

namespace WelveTo.Model.direktori
{
    public class DirectoryItem : Item
    {
        public List<Item> Items { get; set; }
        public DirectoryItem()
        {
            
            // Starts empty so a directory is never left without a list; GetItems replaces it with
            // the scanned children.
            Items = new List<Item>();
        }
    }

    public class FileItem : Item
    {        
        public FileItem()
        {
            
        }
    }

    public class Item
    {              
        public string Name { get; set; }
        public string Path { get; set; }
        public Item()
        {
        }
    }

    public class ItemProvider
    {
        /// <summary>
        /// Lists only the files directly in path, without subfolders. A missing or unreadable
        /// folder makes DirectoryInfo throw, and the exception reaches the caller.
        /// </summary>
        public List<Item> GetItemsString(string path)
        {
            List<Item> items = new List<Item>();

            var dirInfo = new System.IO.DirectoryInfo(path);
            foreach (var fi in dirInfo.GetFiles())
            {
                var item = new FileItem()
                {
                    Name = fi.Name,
                    Path = fi.FullName
                };
                items.Add(item);
            }
            return items;
        }
        /// <summary>
        /// Reads the whole subtree at once, recursing into each subfolder. Each level lists
        /// directories first, then files. For a folder holding subfolder A with x.txt, plus b.txt,
        /// the result is [A{x.txt}, b.txt]. Entries follow the file system's own listing order.
        /// </summary>
        public List<Item> GetItems(string path)
        {
            List<Item> items = new List<Item>();

            var dirInfo = new System.IO.DirectoryInfo(path);
            foreach (var di in dirInfo.GetDirectories())
            {
                var item = new DirectoryItem()
                {
                    Name = di.Name,
                    Path = di.FullName,
                    Items = GetItems(di.FullName)
                };
                items.Add(item);
            }
            foreach (var fi in dirInfo.GetFiles())
            {
                var item = new FileItem()
                {
                    Name = fi.Name,
                    Path = fi.FullName
                };
                items.Add(item);
            }
            return items;
        }
    }

}
