using Business_Layer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The file server's update callback, as KirimPaketIMGP2P registers it: a refresh for every
    /// other machine, none for this machine's own upload.
    /// </summary>
    public class PostedDataTests
    {
        [Fact]
        public void ServerUpdateRefreshesOnlyForOtherMachines()
        {
            ChatClient.PostedData data = new ChatClient.PostedData();
            int refresh = 0;
            data.RefreshList += (s, e) => refresh++;
            UpdateHandler update = data.Server_Update;

            update(MachineInfo.GetJustIP());
            update("another-machine");

            Assert.Equal(1, refresh);
        }
    }
}
