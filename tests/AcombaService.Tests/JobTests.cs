/*
 * Drives the agent shared by the "agent" collection from end to end. Each test sends one request
 * type through agent.Send, then reads the reply with agent.Answer when one answer is expected, or
 * with agent.Streamed when answers are followed by a total. The agent and its accounting data
 * persist between tests, so tests that change a shared setting such as the password restore it in
 * a finally block. The helpers at the end wrap order requests: SaveOrder asserts that no exception
 * came back, and ImportOrder expects exactly one streamed answer carrying an Order.
 */
using System;
using System.IO;
using System.Linq;
using AcombaService.Configuration;
using Amazon.S3.Model;
using Newtonsoft.Json.Linq;
using Utilities.SQS;
using Xunit;

namespace AcombaService.Tests
{
    /// <summary>
    /// One test a job, each sent to the running agent the way its command server sends it.
    /// </summary>
    [Collection("agent")]
    public class JobTests
    {
        /// <summary>
        /// The fixture shared by both classes of the "agent" collection, injected by xUnit through
        /// the constructor; changes made to it are seen by later tests.
        /// </summary>
        private readonly Agent agent;

        public JobTests(Agent agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void StartPostsTheConfigAndPollsTheQueueItGot()
        {
            // Start must have posted the configuration exactly once, because Single fails on zero
            // or several posts, and its DataPath must point at the stub company folder.
            var config = Agent.Posted("/Config").Single();
            Assert.EndsWith("stubs/company", (string)config["DataPath"]);
            // A TestRequest answered READY shows the agent polls the queue it was given at start.
            Assert.Equal("READY", Status(agent.Send("TestRequest", new { JobStatusId = 1 })));
        }

        [Theory]
        [InlineData("Client", "Number", "1001")]
        [InlineData("PaymentTerm", "Label", "Net 30")]
        [InlineData("ProductGroup", "Label", "Hardware")]
        [InlineData("Product", "ProductItems[?(@.Code == 'SHIRT-BLUE')].Price", "17.5")]
        [InlineData("Product", "ProductItems[?(@.Code == 'SHIRT-RED-L')].LabelES", "Camisa COLOR: RED SIZE: L")]
        [InlineData("Product", "RelatedProducts[?(@.Product.Code == 'WIDGET')].Quantity", "4")]
        [InlineData("Project", "Number", "A/B")]
        [InlineData("SalesRep", "Label", "Sam Seller")]
        [InlineData("TaxException", "Taxes[0].Rate", "0.049875")]
        [InlineData("TaxGroup", "Label", "QC")]
        [InlineData("Territory", "Label", "North")]
        public void SyncStreamsTheEntitiesThenTheirTotal(string entity, string path, string expected)
        {
            // Each row names an entity, a JSON path into one synced entity and the value expected
            // there; for example, the SHIRT-BLUE row needs some product whose item with that code
            // has Price 17.5.
            var queue = agent.Send("SyncRequest", new { EntityName = entity, Lang = "en" });
            var entities = agent.Streamed(queue, out int total);
            // The total sent after the stream must equal the number of entities streamed, so a
            // lost or extra message fails here.
            Assert.Equal(entities.Count, total);
            // SelectToken gives null when the path matches nothing, which never equals the
            // expected text; values are compared as strings, so 4 and 0.049875 are written as
            // text.
            Assert.Contains(entities, e => (string)e.SelectToken(path) == expected);
        }

        [Fact]
        public void TestRequestLogsInWithTheConfig()
        {
            // Each test uses its own JobStatusId, so posts to a job status path are not mixed up
            // between tests.
            var answer = agent.Answer(agent.Send("TestRequest", new { JobStatusId = 2 }), out string status);
            Assert.Equal("READY", status);
            Assert.Null((string)answer["Exception"]);
        }

        [Fact]
        public void TestRequestWithAWrongPasswordIsAnsweredInTheRequestLanguage()
        {
            // The config object is read by the running agent at login, so this change reaches the
            // next request; the finally block restores it so later tests can log in.
            agent.Service.Config.Acomba.Password = "wrong";
            try
            {
                var answer = agent.Answer(agent.Send("TestRequest", new { JobStatusId = 3, Lang = "fr" }), out string status);
                Assert.Equal("ERROR", status);
                // With Lang fr the message comes back in French, and the failure is also posted
                // once to the job status path for id 3.
                Assert.Equal("Le nom d'utilisateur ou le mot de passe est erroné.", (string)answer["Exception"]);
                Assert.Single(Agent.Posted("/JobStatus/3"));
            }
            finally
            {
                agent.Service.Config.Acomba.Password = "secret";
            }
        }

        [Fact]
        public void CreateInvoiceCreatesAnUnknownClientAndItsInvoicedToClient()
        {
            // The client has no Cp, only a label and address, so the agent must create it,
            // together with a separate invoiced-to client that UseInvoicedTo asks it to use.
            var answer = agent.Answer(agent.Send("CreateInvoiceRequest", new
            {
                TxId = 21, TxCode = "T-21", UseInvoicedTo = true,
                Transaction = new
                {
                    Client = new { Label = "Zeta New", Address = "9 New St", InvoicedTo = new { Label = "Zeta Billing" } },
                    Items = new[] { new { Label = "Widget", Quantity = 1, Price = 10.0, Taxable = true, Product = new { Code = "WIDGET" } } }
                }
            }));
            Assert.Null((string)answer["Exception"]);
            var customer = new AcoSDK.Customer { PKey_CuNumber = (string)answer["Client"]["Number"] };
            // FindKey on the returned number must return 0, which loads the customer record before
            // its fields are read.
            Assert.Equal(0, customer.FindKey(1, true));
            Assert.Equal("Zeta New", customer.CuName);
            Assert.Equal((string)answer["Client"]["InvoicedTo"]["Number"], customer.CuInvoicedToNumber);
            // The invoice card at the returned Cp must carry the returned number, be an invoice
            // and point at the new customer's card position.
            var invoice = Agent.Card((int)answer["Cp"]);
            Assert.Equal((string)answer["Number"], invoice.InInvoiceNumber);
            Assert.Equal(AcoSDK.InvoicingType.ITp_Invoice, invoice.InInvoiceType);
            Assert.Equal(customer.CardPos, invoice.InCustomerSupplierCP);
        }

        [Fact]
        public void SaveOrderAddsANewOrderThatImportOrdersReadsBack()
        {
            // Client and sales rep are sent only by Cp (3 and 1); the import reports them as 1003
            // and 7 with the stored address, so the order is linked to existing records.
            var saved = SaveOrder(new { Client = new { Cp = 3 }, SalesRep = new { Cp = 1 }, ShippingInfo = new { Name = "Gamma Dock", Address = "5 Pier St" }, Items = Widgets(4) });
            var order = ImportOrder((string)saved["Number"]);
            Assert.Equal((int)saved["Cp"], (int)order["Cp"]);
            Assert.Equal("1003", (string)order["Client"]["Number"]);
            Assert.Equal("3 Campus Rd", (string)order["Client"]["Address"]);
            Assert.Equal("Gamma Dock", (string)order["ShippingInfo"]["Name"]);
            Assert.Equal("7", (string)order["SalesRep"]["Number"]);
            Assert.Equal(4, (double)order["Items"][0]["Quantity"]);
        }

        [Fact]
        public void SaveOrderChangesAnExistingOrder()
        {
            // Three saves of one order: first as new, then with its Cp and Number, then with its
            // Number alone. Each later save must reuse the first Cp rather than add an order.
            var saved = SaveOrder(new { Client = new { Cp = 3 }, Items = Widgets(4) });
            var changed = SaveOrder(new { Cp = (int)saved["Cp"], Number = (string)saved["Number"], Description = "changed", Client = new { Cp = 3 }, Items = Widgets(6) });
            Assert.Equal((int)saved["Cp"], (int)changed["Cp"]);
            var order = ImportOrder((string)saved["Number"]);
            Assert.Equal("changed", (string)order["Description"]);
            // Single checks that the item list was replaced by one line of 6, not extended beyond
            // the first 4.
            Assert.Equal(6, (double)order["Items"].Single()["Quantity"]);
            // Without a Cp, the existing order is found by its Number.
            var byNumber = SaveOrder(new { Number = (string)saved["Number"], Client = new { Cp = 3 }, Items = Widgets(7) });
            Assert.Equal((int)saved["Cp"], (int)byNumber["Cp"]);
            Assert.Equal(7, (double)ImportOrder((string)saved["Number"])["Items"].Single()["Quantity"]);
        }

        [Fact]
        public void SaveOrderWithCreateInvoiceTurnsTheOrderIntoAnInvoiceWithItsAddressesAndDeposit()
        {
            // Saves over stored order 5001 at Cp 1 and asks for an invoice in the same request;
            // CpFromRequest echoes the Cp that was sent.
            var answer = SaveOrder(new { Cp = 1, Number = "5001", Client = new { Cp = 1 }, TaxGroup = new { Cp = 1 }, Items = Widgets(2) }, createInvoice: true);
            Assert.Equal(1, (int)answer["CpFromRequest"]);
            var invoice = Agent.Card((int)answer["InvoiceCP"]);
            Assert.Equal((string)answer["InvoiceNumber"], invoice.InInvoiceNumber);
            Assert.Equal(AcoSDK.InvoicingType.ITp_Invoice, invoice.InInvoiceType);
            Assert.Equal("5001", invoice.InAssociatedOrder);
            // The request carries no shipping info, so this ship name and address come from stored
            // data.
            Assert.Equal("Alpha Warehouse", invoice.InShipName);
            Assert.Equal("100 Main St", invoice.InAddress);
            Assert.Equal(2, invoice.get_ILOrderedQty(1));
            // Card 3 is a deposit whose associated order must now be the new invoice's number.
            var deposit = Agent.Card(3);
            Assert.Equal(AcoSDK.TransARType.TA_Deposit, deposit.InTransactionType);
            Assert.Equal(invoice.InInvoiceNumber, deposit.InAssociatedOrder);
        }

        [Fact]
        public void SaveOrderWithCreateInvoiceTurnsANewOrderIntoAnInvoice()
        {
            // Without a Cp or Number the order is new, so the invoice must point at the number the
            // answer assigned.
            var answer = SaveOrder(new { Client = new { Cp = 2 }, TaxGroup = new { Cp = 1 }, Items = Widgets(2) }, createInvoice: true);
            var invoice = Agent.Card((int)answer["InvoiceCP"]);
            Assert.Equal((string)answer["InvoiceNumber"], invoice.InInvoiceNumber);
            Assert.Equal(AcoSDK.InvoicingType.ITp_Invoice, invoice.InInvoiceType);
            Assert.Equal((string)answer["Number"], invoice.InAssociatedOrder);
        }

        [Fact]
        public void ImportOrdersByNumbersAnswersEachNumber()
        {
            // Twelve numbers go out as a batch of ten, then two.
            var numbers = new[] { "5002" }.Concat(Enumerable.Range(401, 11).Select(n => "0" + n)).ToArray();
            // Range(401, 11) gives 401 to 411, written 0401 to 0411; with 5002 that makes 12
            // numbers, and the total counts each of them.
            var answers = agent.Streamed(agent.Send("ImportOrdersRequest", new { Lang = "en", Numbers = numbers }), out int total);
            Assert.Equal(12, total);
            // The order of answers is not fixed, so both lists are sorted before comparing.
            Assert.Equal(numbers.OrderBy(n => n), answers.Select(a => (string)a["Number"]).OrderBy(n => n));
            Assert.Equal("1003", (string)answers.Single(a => (string)a["Number"] == "5002")["Order"]["Client"]["Number"]);
            // Only 5002 exists; every other number gets its own OrderNotFoundException answer
            // instead of being dropped.
            Assert.All(answers.Where(a => (string)a["Number"] != "5002"), a => Assert.Equal("OrderNotFoundException", (string)a["ExceptionClassName"]));
        }

        [Fact]
        public void ImportOrdersByDateRangeIncludesBothBounds()
        {
            // From and To are the same instant, so only an order dated exactly there can match; a
            // single answer with total 1 shows that both bounds are inclusive.
            var queue = agent.Send("ImportOrdersRequest", new { Lang = "en", From = "2026-04-01T00:00:00", To = "2026-04-01T00:00:00" });
            var answers = agent.Streamed(queue, out int total);
            Assert.Equal("5002", (string)answers.Single()["Number"]);
            Assert.Equal(1, total);
        }

        [Fact]
        public void AnUnknownRequestTypeIsAnsweredWithAnErrorAndPostedToItsJobStatus()
        {
            var answer = agent.Answer(agent.Send("NoSuchRequest", new { JobStatusId = 4242 }), out string status);
            Assert.Equal("ERROR", status);
            Assert.Equal("NotSupportedException", (string)answer["ExceptionClassName"]);
            Assert.Equal("NotSupportedException", (string)Agent.Posted("/JobStatus/4242").Single()["ExceptionClassName"]);
        }

        [Fact]
        public void AnS3BodyIsReadThenDeleted()
        {
            var s3 = AwsClientManager.get().getAmazonS3();
            s3.PutBucket("progression-temp");
            var queue = agent.NewQueue();
            s3.PutObject(new PutObjectRequest { BucketName = "progression-temp", Key = "test.json", ContentBody = new JObject { ["ResponseQueueUrl"] = queue }.ToString() });
            agent.SendRaw("TestRequest", "s3://progression-temp/test.json");
            Assert.Equal("READY", Status(queue));
            // An empty bucket afterwards shows the object was deleted once it was read.
            Assert.Empty(s3.ListObjects("progression-temp").S3Objects);
        }

        [Fact]
        public void TheDebugFlagOfARequestSetsTheLogLevel()
        {
            var log = log4net.LogManager.GetLogger(typeof(Service));
            // Status waits for each answer, so the log level is checked only after the request
            // with Debug true, and then false, has been handled.
            Status(agent.Send("TestRequest", new { Debug = true }));
            Assert.True(log.IsDebugEnabled);
            Status(agent.Send("TestRequest", new { Debug = false }));
            Assert.False(log.IsDebugEnabled);
        }

        [Fact]
        public void TheConfigStoresTheAccountingPasswordEncryptedAndHoldsItPlain()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var config = Config.ReadFromXmlFile();
            config.WriteToXmlFile(dir);
            Assert.Equal("secret", config.Acomba.Password);
            // The password must not appear as plain element text in the written file, while both
            // the in-memory config and the one read back hold it as secret.
            Assert.DoesNotContain(">secret<", File.ReadAllText(Path.Combine(dir, Config.ACOMBA_CONFIG_FILE_NAME)));
            var read = Config.ReadFromXmlFile(dir);
            Assert.Equal("secret", read.Acomba.Password);
            Assert.Equal(config.PLive.Url, read.PLive.Url);
        }

        private string Status(string queue)
        {
            agent.Answer(queue, out string status);
            return status;
        }

        private static object[] Widgets(int quantity)
        {
            // One taxable WIDGET line priced 10.0, with the quantity given.
            return new object[] { new { Label = "Widget", Quantity = quantity, Price = 10.0, Taxable = true, Product = new { Code = "WIDGET" } } };
        }

        private JObject SaveOrder(object transaction, bool createInvoice = false)
        {
            // TxId is fixed at 31; the null-Exception check stops the calling test at a failed
            // save.
            var answer = agent.Answer(agent.Send("SaveOrderRequest", new { TxId = 31, Transaction = transaction, CreateInvoice = createInvoice }));
            Assert.Null((string)answer["Exception"]);
            return answer;
        }

        private JObject ImportOrder(string number)
        {
            var queue = agent.Send("ImportOrdersRequest", new { Lang = "en", Numbers = new[] { number } });
            // Single demands exactly one streamed answer; its Order is returned and the total is
            // discarded.
            return (JObject)agent.Streamed(queue, out _).Single()["Order"];
        }
    }
}
