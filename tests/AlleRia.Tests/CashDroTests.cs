/*
 * Runs the CashDro client against CashDroMachine.Machine, which MachineFixture starts once for the
 * class on a free loopback port. CashDroServices.Create hands every test the same client, so the
 * constructor calls Init each time. Pay runs a sale, checks that the client cleared IsPaying and
 * RunningOperationId, and returns what OnPaySuccessfulEvent reported. The machine's operations and
 * piece levels carry over between tests in the class.
 */
using BlazorHybrid.Win.Shared;
using CashDro;
using DORVOLIO.Services;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace AlleRia.Tests
{
    /// <summary>
    /// The stand-in CashDro machine on 127.0.0.1, for the whole class.
    /// </summary>
    public sealed class MachineFixture : IDisposable
    {
        public readonly string Address;
        public readonly CashDroMachine.Machine Machine;

        public MachineFixture()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // HttpListener prefixes must end in "/"; Init gets Address without it and, since it
            // starts with http, keeps it unchanged.
            Machine = new CashDroMachine.Machine(Address + "/", "admin", "1234");
            Machine.Start();
        }

        public void Dispose() => Machine.Stop();
    }

    /// <summary>
    /// The CashDro client as the windows and the page call it.
    /// </summary>
    public class CashDroTests : IClassFixture<MachineFixture>
    {
        private readonly CashDroServices dataService = CashDroServices.Create();
        private readonly string address;

        public CashDroTests(MachineFixture machine)
        {
            address = machine.Address;
            // Needed every time because A_wrong_key_fails_the_connect leaves a wrong key in the
            // shared client.
            dataService.Init(address, "admin", "1234", Environment.MachineName, "1");
        }

        /// <summary>Runs a payment as the CashDro window does and notes the event it raises.</summary>
        private async Task<(CashDroResult result, bool? paid)> Pay(decimal total, Func<Task> whilePaying = null)
        {
            bool? paid = null;
            Action<bool> onPaid = e => paid = e;
            dataService.OnPaySuccessfulEvent += onPaid;
            try
            {
                // Not awaited yet, so whilePaying runs while the sale polls the machine about once
                // a second.
                var payment = dataService.CashDro收银机工作流Async(total, "tester", OperationType.venta, false);
                if (whilePaying != null)
                {
                    await whilePaying();
                }
                var result = await payment;
                Assert.False(dataService.IsPaying);
                Assert.Null(dataService.RunningOperationId);
                return (result, paid);
            }
            finally
            {
                dataService.OnPaySuccessfulEvent -= onPaid;
            }
        }

        /// <summary>Waits, up to a generous bound, until the payment has started on the machine.</summary>
        private async Task UnderWay()
        {
            // If IsPaying is still false after 20 seconds, the test's own assertions fail.
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!dataService.IsPaying && DateTime.UtcNow < deadline)
            {
                await Task.Delay(20);
            }
        }

        [Fact]
        public async Task Connect_reads_the_devices_and_the_page_sees_the_status()
        {
            var config = Config.Create();
            var bridge = new LocalService.Bridge();
            try
            {
                config.CashDroIP = address;
                dataService.Initialized = false;
                // The page sees the CashDro only with Initialized true and an address in Config;
                // clearing either one gives false.
                Assert.False(bridge.GetCashDroStatus());

                var diagnosis = await dataService.CashDro查询状态();
                dataService.Initialized = true;
                Assert.Equal(2, diagnosis.Devices.Count());
                Assert.True(bridge.GetCashDroStatus());

                config.CashDroIP = "";
                Assert.False(bridge.GetCashDroStatus());
            }
            finally
            {
                config.CashDroIP = null;
                dataService.Initialized = false;
            }
        }

        [Fact]
        public async Task A_sale_takes_the_money_and_gives_the_change()
        {
            // 205 cents: on the first ask the machine takes the smallest piece that covers the
            // rest, the 500 note. That finishes the sale with totalout 500 - 205 = 295.
            var (result, paid) = await Pay(2.05m);

            Assert.True(result.Success);
            Assert.Equal(5.00m, result.TotalIn);
            Assert.Equal(2.95m, result.TotalOut);
            Assert.True(paid);
            Assert.Contains("\"state\": \"F\"", dataService.MoneypayIILastinfo);
            Assert.Equal("2.05 / 5.00", dataService.FootInfo);
        }

        [Fact]
        public async Task Clearing_IsPaying_cancels_the_sale_on_the_machine()
        {
            // 10000 cents: no piece is that big, so each ask adds the 5000 note, and the sale
            // would end on the second ask, about two seconds in. Clearing IsPaying before the
            // first ask cancels the sale before any money is taken in.
            var (result, paid) = await Pay(100m, async () =>
            {
                await UnderWay();
                Assert.True(dataService.IsPaying);
                dataService.IsPaying = false;
            });

            Assert.False(result.Success);
            Assert.False(paid);
            await dataService.CashDro查询正在执行的任务();
            // When every operation is finished, the machine answers LogId -1, which the client
            // turns into null.
            Assert.Null(dataService.RunningOperationId);
        }

        [Fact]
        public async Task Terminal_finds_the_running_operation_and_abandons_it()
        {
            var (result, paid) = await Pay(100m, async () =>
            {
                await UnderWay();
                var id = dataService.RunningOperationId;
                // Cleared so that the assertion below shows the id came back from the machine.
                dataService.RunningOperationId = null;

                await dataService.CashDro查询正在执行的任务();
                Assert.Equal(id, dataService.RunningOperationId);
                // Cancelling with type 2 gives back what came in, so the polling loop sees state F
                // with nothing kept and reports failure.
                Assert.Equal(1, (await dataService.放弃交易(dataService.RunningOperationId)).code);
            });

            Assert.False(result.Success);
            Assert.False(paid);
        }

        [Fact]
        public async Task Levels_count_the_pieces_under_their_minimum()
        {
            var levels = await dataService.CashDro查询纸币数量();

            Assert.Equal(12, levels.pieces.Count);
            // Only the 0.50 coin is under its minimum. Sales in this class only raise the 5.00 and
            // 50.00 levels, so the count holds in any test order.
            Assert.Equal(1, levels.Alerts());
            Assert.Equal("0.50 : 2/5", levels.PieceLites().Single().ToString());
            Assert.Equal("none", levels.response.errorMessage);
        }

        [Fact]
        public async Task A_wrong_key_fails_the_connect_and_the_levels_tell_why()
        {
            dataService.Init(address, "admin", "wrong", Environment.MachineName, "1");

            // CashDro查询状态 throws with the reply's errorMessage, while CashDro查询纸币数量 returns the
            // failed reply with null pieces.
            var error = await Assert.ThrowsAnyAsync<Exception>(() => dataService.CashDro查询状态());
            Assert.Equal("Wrong user or password", error.Message);
            var levels = await dataService.CashDro查询纸币数量();
            Assert.Null(levels.pieces);
            Assert.Equal("Wrong user or password", levels.response.errorMessage);
        }
    }
}
