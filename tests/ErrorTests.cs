/*
 * Checks the user message chosen for each kind of error code and the exceptions thrown when a
 * message lacks its arguments. Also checks how system exceptions are wrapped, and the XML written
 * for an error chain and for a report description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GT;
using Xunit;

public class ErrorTests
{
    static string UserMessage(MANAGED_RETURN code, string extra = null)
    {
        // Every error made here stores "stored text" as its message, which the GT_STD_INFO case
        // expects back as the user message.
        return new ManagedException(MANAGED_ERROR_CLASS.CLASS_UNDEFINED, code, "stored text", extra).GetUserUnderstandableMessage();
    }

    [Fact]
    public void UserMessage_is_the_table_text_for_each_kind_of_case()
    {
        // A refused connection maps to the install text, which has no placeholder, so the result
        // equals the raw table text.
        Assert.Equal(Utility.GetString(ManagedException.GPA2MSG_SERVER_INSTALL_ERROR), UserMessage(MANAGED_RETURN.GT_CONNECTION_REFUSED));
        Assert.Contains("/home/target", UserMessage(MANAGED_RETURN.GT_NO_PERMISSION, "/home/target"));
        Assert.Contains("trace.cap", UserMessage(MANAGED_RETURN.GT_NOT_FOUND, "trace.cap"));
        // The file-get text needs two values, taken here from a list: the file and the host.
        string getFailed = new ManagedException(MANAGED_ERROR_CLASS.CLASS_UNDEFINED, MANAGED_RETURN.GT_FILE_GET_FAILED, "m",
            new List<string> { "frame.cap", "target-host" }).GetUserUnderstandableMessage();
        Assert.Contains("frame.cap", getFailed);
        Assert.Contains("target-host", getFailed);
        // A failed transfer gives two table texts joined, the first one ending in the space
        // between them.
        Assert.Equal(Utility.GetString(ManagedException.GPA2MSG_FILE_TRANSFER_FAILED) + Utility.GetString(ManagedException.GPA2MSG_FILE_TRANSFER_ADVICE),
            UserMessage(MANAGED_RETURN.GT_FILE_TRANSFER_FAILED));
        Assert.Equal("stored text", UserMessage(MANAGED_RETURN.GT_STD_INFO));

        string unknown = Utility.GetString(ManagedException.GPA2MSG_SERVER_UNKNOWN_ERROR);
        Assert.Equal(unknown, UserMessage(MANAGED_RETURN.GT_TIMEOUT));
        // A code with no case of its own, whether known like GT_TIMEOUT or out of range like 9999,
        // gets the unknown-error text.
        Assert.Equal(unknown, new ManagedException(0, 9999, "m", "src", 1).GetUserUnderstandableMessage());
    }

    [Fact]
    public void Messages_missing_their_arguments_throw()
    {
        ManagedException oneEntry = new ManagedException(MANAGED_ERROR_CLASS.CLASS_UNDEFINED, MANAGED_RETURN.GT_FILE_GET_FAILED, "m", new List<string> { "frame.cap" });
        // One list entry for a text that uses {0} and {1} throws ArgumentOutOfRangeException
        // rather than leaving a gap. FormatString with no values for a {0} text throws
        // FormatException.
        Assert.Throws<ArgumentOutOfRangeException>(() => oneEntry.GetUserUnderstandableMessage());
        Assert.Throws<FormatException>(() => Utility.FormatString(ManagedException.GPA2MSG_SERVER_PERMISSION_ERROR));
    }

    [Fact]
    public void Wrapping_a_system_exception_keeps_its_inner_one_as_previous_error()
    {
        ManagedException error = new ManagedException(new IOException("outer", new InvalidOperationException("inner")));

        // Neither system exception carries a code, so both get UNKNOWN, and the chain stops after
        // the inner exception.
        Assert.Equal(MANAGED_RETURN.UNKNOWN, error.GetErrCodeType());
        Assert.Equal("outer", error.Message);
        Assert.Equal(MANAGED_RETURN.UNKNOWN, error.GetPrevEx().GetErrCodeType());
        Assert.Equal("inner", error.GetPrevEx().GetMsg());
        Assert.Null(error.GetPrevEx().GetPrevEx());
    }

    [Fact]
    public void SaveErrorFile_writes_each_error_of_the_chain_and_the_config()
    {
        ErrorReportConfig.Instance.ApplicationPath = "viewer.exe";
        ErrorReportConfig.Instance.ErrorSourceApp = ErrorReportConfig.ERROR_SOURCE_APP.CAPTURE_TOOL;
        ManagedException cause = new ManagedException(0, (int)MANAGED_RETURN.GT_NOT_FOUND, "not there", "C:\\native\\store.cpp", 42, "trace.cap");
        ManagedException error = new ManagedException(MANAGED_ERROR_CLASS.RPC_ERROR, MANAGED_RETURN.GT_TIMEOUT, "no answer", "client.cs", 7, cause);
        string path = Path.GetTempFileName();

        new ErrorReportSave().SaveErrorFile(error, path);

        XmlDocument report = new XmlDocument();
        report.Load(path);
        XmlNodeList errors = report.SelectNodes("/*/Error");
        // Error nodes sit directly under the root, outermost error first. The cause's full source
        // path is reduced to its file name, store.cpp.
        Assert.Equal(2, errors.Count);
        Assert.Equal(((int)MANAGED_ERROR_CLASS.RPC_ERROR).ToString(), errors[0].Attributes["errClass"].Value);
        Assert.Equal(((int)MANAGED_RETURN.GT_TIMEOUT).ToString(), errors[0].Attributes["errCode"].Value);
        Assert.Equal("client.cs", errors[0].Attributes["srcRef"].Value);
        Assert.Equal("7", errors[0].Attributes["srcLine"].Value);
        Assert.Equal("no answer", errors[0].FirstChild.Value);
        Assert.NotNull(errors[0]["stack"]);
        Assert.Equal("store.cpp", errors[1].Attributes["srcRef"].Value);
        Assert.Equal("42", errors[1].Attributes["srcLine"].Value);
        Assert.Equal("not there", errors[1].FirstChild.Value);
        Assert.Equal("viewer.exe", report.SelectSingleNode("/*/*/@ApplicationPath").Value);
        Assert.Equal("CAPTURE_TOOL", report.SelectSingleNode("/*/*/@ErrorSourceApp").Value);
        File.Delete(path);
    }

    [Fact]
    public void WriteErrorReport_puts_a_description_under_the_first_child()
    {
        XmlDataDocument document = new XmlDataDocument();
        document.AppendChild(document.CreateElement("Report"));
        string path = Path.GetTempFileName();

        Module1.WriteErrorReport(document, "clicked save", path);

        XmlDocument report = new XmlDocument();
        report.Load(path);
        // The description text is trimmed before it is compared, so whitespace around it is not
        // part of the check.
        Assert.Equal("clicked save", report.SelectSingleNode("/Report/Description").InnerText.Trim());
        File.Delete(path);
    }
}
