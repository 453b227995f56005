/*
 * End-to-end tests that launch the engine executable as a separate process, wait for its readiness
 * line, then call it over a BasicHttpBinding WCF channel through Icontrol. Engine is an xUnit
 * class fixture, so one process and one channel serve every test in EngineTests, and rows created
 * by one test stay visible to the others. Workflows run asynchronously, so each check polls a list
 * operation through Until until the expected rows appear.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using WorkflowConsoleApplication2;
using Xunit;

namespace WorkflowConsoleApplication2.Tests
{
    //以用户的方式启动引擎进程，经 WCF 调用
    public sealed class Engine : IDisposable
    {
        private readonly Process process;
        private readonly ChannelFactory<Icontrol> factory;
        public readonly Icontrol Client;

        public Engine()
        {
            // The engine runs under mono from the test output folder, with UTF-8 set for both LANG
            // and decoding so that the Chinese readiness line compares equal.
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkflowConsoleApplication2.exe"));
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.StandardOutputEncoding = System.Text.Encoding.UTF8;
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            process = Process.Start(info);
            string line;
            // ReadLine returns null only after the process closes its output, and the assert then
            // fails instead of looping forever.
            while ((line = process.StandardOutput.ReadLine()) != "引擎已启动")
            {
                Assert.True(line != null, "引擎未启动");
            }
            // Draining the remaining output keeps the engine from blocking on a full pipe once
            // nobody reads it.
            process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            factory = new ChannelFactory<Icontrol>(new BasicHttpBinding(), "http://localhost:567/jaltavia/galraroTest");
            Client = factory.CreateChannel();
        }

        public void Dispose()
        {
            factory.Abort();
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The fixture is shared across the tests, so each test uses its own user names to keep its
    /// counts exact.
    /// </summary>
    public class EngineTests : IClassFixture<Engine>
    {
        private readonly Icontrol client;

        public EngineTests(Engine engine)
        {
            client = engine.Client;
        }

        //有限时间内等待满足条件的行
        private static DataRow[] Until(Func<DataSet> list, Func<DataRow[], bool> ok, int seconds = 20)
        {
            // Polls about every 200 ms until ok accepts the rows or the deadline passes, then
            // asserts once on the last read; the default of 20 seconds allows roughly 100 polls.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            DataRow[] rows;
            while (!ok(rows = list().Tables[0].Rows.Cast<DataRow>().ToArray()) && DateTime.Now < end)
            {
                Thread.Sleep(200);
            }
            Assert.True(ok(rows), "等待超时");
            return rows;
        }

        [Fact]
        public void BegingWF_AddsPendingRowToEachApproverOnly()
        {
            client.begingWF("submitter", "O'Brien", "请假");
            client.begingWF("submitter", "approver2", "报销");
            // One of the approver names contains a single quote, and it must still match exactly
            // its own row.
            DataRow first = Until(() => client.GetApproverTask("O'Brien"), r => r.Length == 1).Single();
            DataRow second = Until(() => client.GetApproverTask("approver2"), r => r.Length == 1).Single();
            Assert.Equal(new object[] { "请假", 1, "" }, new[] { first["content"], first["state"], first["result"] });
            Assert.Equal(new object[] { "报销", 1 }, new[] { second["content"], second["state"] });

            //各工作流线程与服务线程同时读写同一张表：不丢行、不出错
            exchangeEvent service = new exchangeEvent(new DataSet1());
            Task crowd = Task.Run(() => Parallel.For(0, 1000, i => { service.Notify(new dataform { guid = i.ToString(), approver = "crowd", state = 1 }); service.GetApproverTask("crowd"); }));
            Assert.True(crowd.Wait(TimeSpan.FromSeconds(60)), "并发读写卡死");
            // Exactly 1000 rows means no concurrent Notify was lost.
            Assert.Equal(1000, service.GetApproverTask("crowd").Tables[0].Rows.Count);
        }

        [Fact]
        public void Approve_RecordsResultAndEnds_ThenFaultsOnBadOrDecided()
        {
            client.begingWF("O'Brien", "manager", "出差");
            client.begingWF("O'Brien", "director", "采购");
            string guid = (string)Until(() => client.GetApproverTask("manager"), r => r.Length == 1).Single()["guid"];
            client.Approve(guid, "同意");
            // Waits until both forms of the proposer are listed and at least one of them has state
            // 3.
            DataRow[] rows = Until(() => client.GetProposerTask("O'Brien"), r => r.Length == 2 && r.Any(x => (int)x["state"] == 3));
            DataRow decided = rows.Single(x => (string)x["guid"] == guid);
            Assert.Equal(new object[] { 3, "同意", "出差" }, new[] { decided["state"], decided["result"], decided["content"] });
            Assert.Equal(1, (int)rows.Single(x => (string)x["guid"] != guid)["state"]);
            Assert.Empty(client.GetApproverTask("manager").Tables[0].Rows);

            Assert.Throws<FaultException>(() => client.Approve(guid, "否决"));
            Assert.Throws<FaultException>(() => client.Approve("not-a-guid", "否决"));
            Assert.Equal("同意", client.GetProposerTask("O'Brien").Tables[0].Select("guid = '" + guid + "'")[0]["result"]);
        }

        [Fact]
        public void NoDecision_TimesOutAfterFiveMinutes()
        {
            client.begingWF("waiter", "absent", "无人审批");
            // Polls for up to 6 * 60 = 360 seconds for the undecided form to reach state 3.
            DataRow row = Until(() => client.GetProposerTask("waiter"), r => r.Length == 1 && (int)r[0]["state"] == 3, 6 * 60).Single();
            Assert.Equal("超时否决", row["result"]);
        }
    }
}
