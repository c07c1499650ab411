using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CompanionApp.Tests
{
    public class CoreTests
    {
        static async Task<JObject> Receive(ClientWebSocket client)
        {
            var buffer = new byte[65536];
            using (var timeout = new CancellationTokenSource(10000))
            {
                var result = await client.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token);
                return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
            }
        }

        static Task Send(ClientWebSocket client, object message)
        {
            var bytes = Encoding.UTF8.GetBytes(JObject.FromObject(message).ToString());
            return client.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        static async Task<ClientWebSocket> Connect(ClassroomMode app)
        {
            app.API.RegisterShouldAccept(address => true);
            var client = new ClientWebSocket();
            await client.ConnectAsync(new Uri("ws://127.0.0.1:" + app.API.WebSocketPort), CancellationToken.None);
            return client;
        }

        [Fact]
        public async Task TimeRequestGoesOutAndItsReplyReachesTheSubscriber()
        {
            using (var harness = new Harness(adSucceeds: false))
            {
                var app = harness.Start();
                var platform = harness.Platform;
                Assert.IsType<AuthView>(platform.CurrentView);

                var subscriber = platform.OnMain(() => new MCAPISubscriber(app.API, platform.DebugLog));
                var times = new BlockingCollection<int>();
                subscriber.OnTimeResponse = (res, req) => times.Add(res.Time);

                using (var client = await Connect(app))
                {
                    platform.OnMain(() => MCMessage.Send(new TimeRequest(MCTimeType.Daytime), MCRequestPriority.High));
                    var request = await Receive(client);
                    Assert.Equal("time query daytime", (string)request["body"]["commandLine"]);

                    await Send(client, new
                    {
                        header = new { requestId = (string)request["header"]["requestId"], messagePurpose = "commandResponse" },
                        body = new { statusCode = 0, body = "Daytime is 6000" }
                    });
                    Assert.True(times.TryTake(out var time, 10000));
                    Assert.Equal(6000, time);
                }
            }
        }

        [Fact]
        public async Task TelemetryEventReachesItsDelegateAndPlayersChanged()
        {
            using (var harness = new Harness(adSucceeds: false))
            {
                var app = harness.Start();
                var platform = harness.Platform;
                var subscriber = platform.OnMain(() => new MCAPISubscriber(app.API, platform.DebugLog));
                var joined = new BlockingCollection<Player>();
                int changed = 0;
                subscriber.OnPlayerJoin += join => joined.Add(join.JoinedPlayer);
                subscriber.OnPlayersChanged += () => Interlocked.Increment(ref changed);

                using (var client = await Connect(app))
                {
                    platform.OnMain(() => subscriber.Subscribe(MCAPI.TelemetryType.PlayerJoin));
                    var subscribe = await Receive(client);
                    Assert.Equal("subscribe", (string)subscribe["header"]["messagePurpose"]);
                    Assert.Equal("PlayerJoin", (string)subscribe["body"]["eventName"]);

                    await Send(client, new
                    {
                        header = new { requestId = Guid.Empty.ToString(), messagePurpose = "event", eventName = "PlayerJoin" },
                        body = new { player = new { Name = "Alex", ID = "id-1", Color = "ff0000", position = new { X = 1, Y = 64, Z = 2 } } }
                    });
                    Assert.True(joined.TryTake(out var player, 10000));
                    Assert.Equal("Alex", player.Name);
                    Assert.Equal("16711680", player.Color);
                    Assert.True(Harness.Eventually(() => changed == 1));
                }
            }
        }
    }
}
