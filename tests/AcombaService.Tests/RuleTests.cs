/*
 * Checks rules the agent's jobs depend on, using the shared agent and its stored data. The tests
 * cover tax lines and totals on created invoices, the default group for lines without a product,
 * and refused clients and order changes. They also cover incremental sync, closing a session after
 * a failed sync, HTTP answers for queues marked for deletion, and the exit code when the agent's
 * credentials are refused. Most tests build requests through the CreateInvoice and Item helpers;
 * the last test runs a separate copy of the agent as a process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using AcoSDK;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AcombaService.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on.
    /// </summary>
    [Collection("agent")]
    public class RuleTests
    {
        private readonly Agent agent;

        public RuleTests(Agent agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// Product group 10 is the default unless told otherwise. When a queue is given, the answer
        /// goes there and is not read, so null is returned and the caller checks the result another
        /// way.
        /// </summary>
        private JObject CreateInvoice(object transaction, int defaultProductGroup = 10, string queue = null, int txId = 41)
        {
            var sent = agent.Send("CreateInvoiceRequest", new { TxId = txId, Lang = "en", DefaultProductGroupNumber = defaultProductGroup, Transaction = transaction }, queue);
            return queue == null ? agent.Answer(sent) : null;
        }

        private static object Item(string code, double price, object taxException = null, object taxes = null, bool taxable = true)
        {
            // A null code makes a line labelled Fee with no Product; taxException and taxes pass
            // through as given and are null when omitted.
            return new { Label = code ?? "Fee", Quantity = 1, Price = price, Taxable = taxable, Product = code == null ? null : new { Code = code }, TaxException = taxException, Taxes = taxes };
        }

        [Fact]
        public void TaxTotalsFollowTheGroupTheExceptionsAndThePerLineTaxesAndAreRoundedOnce()
        {
            // Four lines: WIDGET at 10, BOOK at 20 under tax exception 1, a non-taxable Fee at 5,
            // and WIDGET at 40 with its own taxes of 0.05 and 0.0, plus a transport fee of 10.
            var answer = CreateInvoice(new
            {
                Client = new { Cp = 1 }, TaxGroup = new { Cp = 1 }, TransportFee = 10.0,
                Items = new[]
                {
                    Item("WIDGET", 10),
                    Item("BOOK", 20, taxException: new { Cp = 1 }),
                    Item(null, 5, taxable: false),
                    Item("WIDGET", 40, taxes: new[] { new { Rate = 0.05, TaxRateLine = 0 }, new { Rate = 0.0, TaxRateLine = 1 } })
                }
            });
            var invoice = Agent.Card((int)answer["Cp"]);
            // The customer's project takes line 1, so the items are lines 2 to 5.
            Assert.Equal(InvoicingLineType.IL_Posting, invoice.get_ILType(1));
            Assert.Equal("P100", invoice.ILProjectNumber[1]);
            // Eight lines in all: the project line, four items, the shipping line and two tax
            // lines.
            Assert.Equal(8, invoice.TANumLines);
            // The non-taxable line takes each tax's zero rate line.
            Assert.Equal(1, invoice.get_ILTaxLineRate(4, 1));
            Assert.Equal(1, invoice.get_ILTaxLineRate(4, 2));
            // The transport fee of 10 becomes the shipping line at position 6.
            Assert.Equal(InvoicingLineType.IL_Shipping, invoice.get_ILType(6));
            Assert.Equal(991, invoice.get_ILLineNumber(6));
            Assert.Equal(10, invoice.get_ILTotalAmount(6));
            // GST: 0.50 + 1.50 fixed + 2.00 per line + 0.50 on transport. QST is taxed on GST where
            // the group says so: 1.047375 + 0.9975 + 0 + 1.047375 rounds to 3.09, not 3.10.
            Assert.Equal(new[] { "GST", "QST" }, new[] { invoice.get_ILProductNumber(7), invoice.get_ILProductNumber(8) });
            Assert.Equal(new[] { 992, 993 }, new[] { invoice.get_ILLineNumber(7), invoice.get_ILLineNumber(8) });
            Assert.Equal(new[] { 4.5, 3.09 }, new[] { invoice.get_ILTotalAmount(7), invoice.get_ILTotalAmount(8) });
            Assert.Equal(2310, invoice.ILCharterCP[7]);
        }

        [Fact]
        public void AnExemptCustomerGetsTheGroupRateInsteadOfTheExceptionRate()
        {
            // Client 3 with the same BOOK line under exception 1; the two lines after the item
            // must carry the group's amounts, not the exception's.
            var answer = CreateInvoice(new { Client = new { Cp = 3 }, TaxGroup = new { Cp = 1 }, Items = new[] { Item("BOOK", 20, taxException: new { Cp = 1 }) } });
            var invoice = Agent.Card((int)answer["Cp"]);
            Assert.Equal(new[] { 991, 992 }, new[] { invoice.get_ILLineNumber(2), invoice.get_ILLineNumber(3) });
            Assert.Equal(new[] { 1.5, 2.0 }, new[] { invoice.get_ILTotalAmount(2), invoice.get_ILTotalAmount(3) });
        }

        [Theory]
        [InlineData(99, "The default product group does not exist.")]
        [InlineData(20, "Product group 20 has no sales account.")]
        public void ALineWithoutProductNeedsAnExistingDefaultGroupWithASalesAccount(int group, string message)
        {
            // Only a Fee line with no product is sent, so it must fall to the default group: group
            // 99 is missing and group 20 has no sales account, and each case gives its own
            // message.
            var answer = CreateInvoice(new { Client = new { Cp = 2 }, Items = new[] { Item(null, 5) } }, group);
            Assert.Equal(message, (string)answer["Messages"][0]["Detail"]);
        }

        [Fact]
        public void ANewClientWithAnUnknownTerritoryIsRefused()
        {
            // A client without a Cp must be created, but territory 99 does not exist, so the
            // invoice is refused with a related-entity exception.
            var answer = CreateInvoice(new { Client = new { Label = "Nowhere Inc", Territory = new { Cp = 99 } }, Items = new[] { Item("WIDGET", 10) } });
            Assert.Equal("CreateClientInvalidRelatedEntityException", (string)answer["ExceptionClassName"]);
            Assert.Equal("The client's territory does not exist.", (string)answer["Messages"][0]["Detail"]);
        }

        [Theory]
        [InlineData(99, "7777", 3, "OrderNotFoundException")]
        [InlineData(2, "5002", 1, "OrderIllegalClientUpdateException")]
        public void AnOrderChangeIsRefusedForAnUnknownNumberOrAnotherClient(int cp, string number, int client, string exception)
        {
            var answer = agent.Answer(agent.Send("SaveOrderRequest", new { Transaction = new { Cp = cp, Number = number, Client = new { Cp = client }, Items = new[] { Item("WIDGET", 10) } } }));
            Assert.Equal(exception, (string)answer["ExceptionClassName"]);
            // In both rows card 2 still belongs to customer CP 3, so the refused save changed
            // nothing.
            Assert.Equal(3, Agent.Card(2).InCustomerSupplierCP);
        }

        [Fact]
        public void ASyncThatFailsInItsSessionStillEndsItSoTheNextTestChecksThePassword()
        {
            // The reply queue is the test queue with -gone appended, so sending the answer fails;
            // the wait on the job status post for 4343 makes sure the job has ended first.
            agent.Send("SyncRequest", new { EntityName = "Territory", Lang = "en", JobStatusId = 4343 }, agent.QueueUrl + "-gone");
            Agent.Until(() => Agent.Posted("/JobStatus/4343").Count > 0);
            // If the failed sync had left its session open, this TestRequest could succeed without
            // checking the password; ERROR shows it was checked, and the finally block restores
            // the password.
            agent.Service.Config.Acomba.Password = "wrong";
            try
            {
                agent.Answer(agent.Send("TestRequest", new { JobStatusId = 4344 }), out string status);
                Assert.Equal("ERROR", status);
            }
            finally
            {
                agent.Service.Config.Acomba.Password = "secret";
            }
        }

        [Fact]
        public void AnIncrementalSyncSendsOnlyWhatChangedSinceTheLastSync()
        {
            // In INCREMENTAL mode only clients changed after LastSync are sent, so 1003 and 1004
            // appear and 1001 and 1002 do not.
            var queue = agent.Send("SyncRequest", new { EntityName = "Client", Lang = "en", Mode = "INCREMENTAL", LastSync = "2026-03-01T00:00:00" });
            var numbers = agent.Streamed(queue, out _).Select(c => (string)c["Number"]).ToList();
            Assert.Contains("1003", numbers);
            Assert.Contains("1004", numbers);
            Assert.DoesNotContain("1001", numbers);
            Assert.DoesNotContain("1002", numbers);
        }

        [Fact]
        public void AResponseQueueMarkedForDeletionIsAnsweredOverHttp()
        {
            // With txId 77, the answer is expected as one post to /CreateInvoiceResponse/77, not
            // read from this queue.
            var queue = agent.NewQueue(new Dictionary<string, string> { ["MarkedForDeletion"] = "true" });
            CreateInvoice(new { Client = new { Cp = 2 }, Items = new[] { Item("WIDGET", 10) } }, queue: queue, txId: 77);
            Agent.Until(() => Agent.Posted("/CreateInvoiceResponse/77").Count == 1);
            Assert.NotNull((string)Agent.Posted("/CreateInvoiceResponse/77")[0]["Number"]);
        }

        [Fact]
        public void TheAgentEndsWithExitCode1WhenTheServerRefusesItsCredentials()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Copies the built assemblies so the agent runs from a folder with its own config
            // file.
            foreach (var file in Directory.GetFiles(bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            // The same config as the test agent, with agent-secret replaced by wrong, so the
            // server refuses the agent's credentials.
            File.WriteAllText(Path.Combine(dir, "acomba.config"), File.ReadAllText(Path.Combine(bin, "acomba.config")).Replace("agent-secret", "wrong"));
            using (var agentProcess = Process.Start(new ProcessStartInfo("mono", Path.Combine(dir, "AcombaService.exe")) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Reading standard output to the end keeps the child process from blocking on a
                // full pipe before it exits.
                agentProcess.StandardOutput.ReadToEnd();
                // Allows up to 60000 ms, that is 60 seconds, for the agent to stop on its own, and
                // then requires exit code 1.
                Assert.True(agentProcess.WaitForExit(60000));
                Assert.Equal(1, agentProcess.ExitCode);
            }
        }
    }
}
