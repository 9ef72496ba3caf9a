/*
 * Adapts Business_Layer.PostedData for the chat client: an update whose user differs from
 * MachineInfo.GetJustIP() raises RefreshList, and updates from this machine are ignored.
 */
using System;



using Business_Layer;


namespace ChatClient
{
    public class PostedData : Business_Layer.PostedData
    {
        public override void ImplementedPostData(string user, byte[] data)
        {
            if (!user.Equals(MachineInfo.GetJustIP()))
            {
                
            }
        }

        public override void ImplementedUpdate(string user)
        {
            if (user.Equals(MachineInfo.GetJustIP()))
                return; 
            
            RefreshList?.Invoke(this, null);
        }

        public event EventHandler RefreshList;
    }
}
