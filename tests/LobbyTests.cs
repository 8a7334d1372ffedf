using Xunit;

public class LobbyTests : SceneTest
{
    [Fact]
    public void PlayerJoinsHostedRoomFromList()
    {
        Host();
        using(var bob = Join("Bob"))
        {
            Assert.True(RunUntil(() => bob.Printed("My ID is: 101") && bob.Printed("Room: Ann")));
            Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob"));
        }
    }

    [Fact]
    public void StartShowsLoadingScreenToAllAndTakesRoomOffList()
    {
        Host();
        using(var bob = Join("Bob"))
        {
            Assert.True(RunUntil(() => scene.lobbyRoom.playerList.text == "Bob"));
            scene.Type("start");

            Assert.True(scene.loadingScreen.gameObject.activeSelf);
            Assert.True(RunUntil(() => bob.Printed("Loading screen shown")));
            Assert.True(RunUntil(() => RoomList() == ""));
        }
    }
}
