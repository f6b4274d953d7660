/*
 * Runs requests locally through their servlets, a document state machine, the query builder,
 * assembly redirects read from config text, an XSLT mapping, Excel and Word files, and the default
 * message provider. The servlets' CanHandle answers decide which one runs: a responsible servlet
 * beats a fallback, while two responsible servlets or none at all make dispatch fail.
 * DocumentMachine declares three states and two transitions, and the workflow test walks them
 * through to the end.
 */
using System.Runtime.Serialization;
using System.Xml.Xsl;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Edi;
using Jaltalia.Message;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal.Interop;
using Jaltalia.Mocks.Workflow;
using Jaltalia.Office.Excel;
using Jaltalia.Office.Word;
using Jaltalia.Office.Word.Style;
using Jaltalia.Workflow;
using Jaltalia.Workflow.StateMachines;
using Xunit;

namespace Jaltalia.Components.Tests;

[DataContract(Namespace = "http://tests.example/Part004")]
public sealed class GreetRequest : RequestBase<GreetRequest, string>
{
    [DataMember]
    public string Name { get; set; } = string.Empty;
}

public sealed class GreetServlet : IServlet<GreetRequest, string>
{
    /// <summary>
    /// Always responsible, so every GreetRequest runs here.
    /// </summary>
    public ServletResponsibility CanHandle(GreetRequest request) => ServletResponsibility.IsResponsible;

    public string Execute(GreetRequest request) => "Hello " + request.Name;
}

[DataContract(Namespace = "http://tests.example/Part004")]
public sealed class TranslateRequest : RequestBase<TranslateRequest, string>
{
    [DataMember]
    public string Language { get; set; } = string.Empty;
}

/// <summary>Answers every language, but only as a fallback.</summary>
public sealed class EchoTranslateServlet : IServlet<TranslateRequest, string>
{
    /// <summary>
    /// A fallback loses to any responsible servlet, so this one answers only languages that no
    /// other servlet claims, such as de.
    /// </summary>
    public ServletResponsibility CanHandle(TranslateRequest request) => ServletResponsibility.IsFallback;

    public string Execute(TranslateRequest request) => "echo";
}

/// <summary>Responsible for French; two servlets are responsible for Latin.</summary>
public sealed class FrenchTranslateServlet : IServlet<TranslateRequest, string>
{
    public ServletResponsibility CanHandle(TranslateRequest request)
        => request.Language is "fr" or "la" ? ServletResponsibility.IsResponsible : ServletResponsibility.IsNotResponsible;

    public string Execute(TranslateRequest request) => "bonjour";
}

public sealed class LatinTranslateServlet : IServlet<TranslateRequest, string>
{
    public ServletResponsibility CanHandle(TranslateRequest request)
        => request.Language == "la" ? ServletResponsibility.IsResponsible : ServletResponsibility.IsNotResponsible;

    public string Execute(TranslateRequest request) => "salve";
}

/// <summary>
/// No servlet takes this type, so dispatch fails with a "No implementation" message.
/// </summary>
[DataContract(Namespace = "http://tests.example/Part004")]
public sealed class UnservedRequest : RequestBase<UnservedRequest, string>
{
}

public enum DocumentState { Draft, Review, Published }

public enum DocumentEvent { Submit, Approve }

public sealed class DocumentMachine : StateMachineBase<DocumentState, DocumentEvent>
{
    public DocumentMachine()
    {
        // New instances start in Draft, and reaching Published finishes the run.
        AddInitialStep(DocumentState.Draft);
        AddDefaultStep(DocumentState.Review);
        AddFinalStep(DocumentState.Published);
        // Submit leads only from Draft and Approve only from Review, so firing Submit in Review
        // finds no transition.
        AddDefaultTransition(DocumentState.Draft, DocumentEvent.Submit, DocumentState.Review);
        AddDefaultTransition(DocumentState.Review, DocumentEvent.Approve, DocumentState.Published);
    }
}

/// <summary>
/// Property names match the header cells of the imported sheet and text rows.
/// </summary>
public sealed class Article
{
    public string Title { get; set; } = string.Empty;
    public int Pages { get; set; }
    public decimal Price { get; set; }
}

/// <summary>Part 004: local request dispatch, workflow, Excel, Word and messages.</summary>
public class Part004Tests
{
    [Fact]
    public void Request_runs_locally_on_its_servlet()
    {
        Assert.Equal("Hello Ada", new GreetRequest { Name = "Ada" }.ExecuteSync());
    }

    [Fact]
    public void The_most_responsible_servlet_runs_and_none_or_a_tie_fails()
    {
        Assert.Equal("bonjour", new TranslateRequest { Language = "fr" }.ExecuteSync());
        Assert.Equal("echo", new TranslateRequest { Language = "de" }.ExecuteSync());
        Assert.Contains(nameof(LatinTranslateServlet), Assert.ThrowsAny<InvalidOperationException>(() => new TranslateRequest { Language = "la" }.ExecuteSync()).Message);
        Assert.Contains("No implementation", Assert.ThrowsAny<InvalidOperationException>(() => new UnservedRequest().ExecuteSync()).Message);
    }

    [Fact]
    public void Interop_config_redirects_are_read_beside_a_probing_path()
    {
        // The probing element sits beside the redirect, but only the dependentAssembly yields an
        // entry, keyed by assembly name with the new version.
        const string config = "<configuration><runtime><assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\">"
            + "<probing privatePath=\"lib\"/>"
            + "<dependentAssembly><assemblyIdentity name=\"Pens\" culture=\"neutral\"/><bindingRedirect oldVersion=\"0.0.0.0-2.0.0.0\" newVersion=\"2.0.0.0\"/></dependentAssembly>"
            + "</assemblyBinding></runtime></configuration>";

        var redirect = Assert.Single(ApplicationInitializationHelper.CreateAssemblyMapping(config));
        Assert.Equal(("Pens", new Version(2, 0, 0, 0)), (redirect.Key, redirect.Value.Version));
    }

    [Fact]
    public void Query_parameters_take_their_clauses_settings()
    {
        var query = new QueryBuilder("select * from Pens where");
        // "pen" upper-cased with a % appended on the right gives "PEN%".
        query.AddStringClause("Name like {0}", ParameterFormats.LikeRightSide | ParameterFormats.Uppercase, "pen");
        query.AddClause("Stock > 0");
        // true maps to the first of the two given texts, "Y".
        query.AddBooleanClause("Active = {0}", "Y", "N", true);
        // 2.5 formatted with "0.00" gives the text "2.50".
        query.AddFormattedClause("Price < {0}", "0.00", 2.5m);

        Assert.Equal(new object[] { "PEN%", "Y", "2.50" }, query.Parameters);
        // Clauses are joined with " and " after the base text, and only clauses carrying a value
        // take a numbered placeholder, so the stock clause takes none.
        Assert.Equal("select * from Pens where Name like :p0 and Stock > 0 and Active = :p1 and Price < :p2", query.ToString());
    }

    [Fact]
    public void Mapping_that_cannot_run_throws_an_xslt_exception()
    {
        // The second argument is not a usable stylesheet, and the exception message quotes it.
        var exception = Assert.Throws<XsltException>(() => BizTalk2002.XslTransform("<order/>", "<mapsource/>"));
        Assert.Contains("<mapsource/>", exception.Message);
    }

    [Fact]
    public void State_machine_moves_through_its_events_and_finishes()
    {
        var instance = new StateMachineInstanceMock(4711, typeof(DocumentMachine).AssemblyQualifiedName!);

        var reply = instance.FireEvent(DocumentEvent.Submit);
        Assert.Equal(DocumentState.Draft, reply.StateBefore);
        Assert.Equal(DocumentState.Review, reply.StateAfter);
        // Review has no Submit transition, so TryFireEvent reports false instead of throwing.
        Assert.False(instance.TryFireEvent(DocumentEvent.Submit));

        instance.FireEvent(DocumentEvent.Approve);
        Assert.Equal(nameof(DocumentState.Published), instance.CurrentStateName);
        Assert.Equal(ExecutionState.Finished, instance.ExecutionState);
        // History lists the states entered through events, not the initial Draft.
        Assert.Equal(new[] { "Review", "Published" }, instance.History.Select(entry => entry.StateName));
        Assert.Throws<WorkflowException>(() => instance.FireEvent(DocumentEvent.Approve));
    }

    [Fact]
    public void State_machine_validator_accepts_a_sound_machine()
    {
        // The test passes when Validate returns without throwing.
        StateMachineValidator.Validate(new DocumentMachine());
    }

    [Fact]
    public void Xlsx_is_written_read_back_and_imported()
    {
        using var stream = new MemoryStream();
        using (var writer = new ExcelFileWriter(stream))
        {
            var sheet = writer.AddSheet("Articles");
            // Rows and cells are indexed from zero, and row 0 holds the headers.
            sheet[0][0].SetValue("Title");
            sheet[0][1].SetValue("Pages");
            sheet[0][2].SetValue("Price");
            sheet[1][0].SetValue("Manual");
            sheet[1][1].SetValue(12);
            sheet[1][2].SetValue(9.5m);
            writer.Save();
        }

        stream.Position = 0;
        using (var reader = new ExcelFileReader(stream))
        {
            // RowCount includes the header row, so one data row gives 2.
            Assert.Equal(2, reader["Articles"].RowCount);
            var row = reader["Articles"].Rows.Skip(1).First();
            Assert.Equal("Manual", row.Cells[0].GetValue<string>());
            Assert.Equal(12, row.Cells[1].GetValue<int>());
        }

        stream.Position = 0;
        // The same bytes, rewound again, are imported by header name into Article objects, and the
        // header row yields no article.
        var articles = new ExcelImport(new ExcelImportParameters { Stream = stream }).ReadRows<Article>().ToList();
        var article = Assert.Single(articles);
        Assert.Equal("Manual", article.Title);
        Assert.Equal(12, article.Pages);
        Assert.Equal(9.5m, article.Price);
    }

    [Fact]
    public void Text_import_trims_columns_found_in_another_order()
    {
        // The headers come in a different order from Article's properties and are matched by name,
        // while TrimOption.Both strips the spaces around the title.
        var parameters = new ExcelImportParameters { ImportSource = ExcelImportSource.Text, TextRows = new[] { "Pages\tTitle", "12\t  Manual  " }, TrimOption = StringTrimOption.Both };

        var article = Assert.Single(new ExcelImport(parameters).ReadRows<Article>());
        Assert.Equal("Manual", article.Title);
        Assert.Equal(12, article.Pages);
    }

    [Fact]
    public void Xlsx_cell_written_again_with_a_date_reads_back_the_date()
    {
        using var stream = new MemoryStream();
        using (var writer = new ExcelFileWriter(stream))
        {
            var sheet = writer.AddSheet("Dates");
            sheet[0][0].SetValue("Due");
            // The second SetValue replaces the text in the same cell, so the sheet keeps a single
            // row.
            sheet[0][0].SetValue(new DateTime(2024, 3, 1));
            writer.Save();
        }

        stream.Position = 0;
        using var reader = new ExcelFileReader(stream);
        Assert.Equal(new DateTime(2024, 3, 1), reader["Dates"].Rows.Single().Cells[0].GetValue<DateTime>());
    }

    [Fact]
    public void Docx_is_written_with_its_paragraphs()
    {
        // The unique temp file name keeps runs apart, and finally deletes the file even when an
        // assertion fails.
        var filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
        try
        {
            using (var writer = new WordFileWriter(filename))
            {
                // The newline splits the text without leaving a character in the body's InnerText.
                writer.AddParagraph(new WordParagraph("First line\nSecond line"));
            }

            using var document = WordprocessingDocument.Open(filename, false);
            Assert.Equal("First lineSecond line", document.MainDocumentPart!.Document.Body!.InnerText);
        }
        finally
        {
            File.Delete(filename);
        }
    }

    [Fact]
    public void Docx_style_keeps_its_properties_in_schema_order()
    {
        var filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
        try
        {
            using (var writer = new WordFileWriter(filename))
            {
                writer.AddStyle(new WordParagraphStyle("Note")
                {
                    StyleRunFontSize = 24,
                    StyleRunColor = System.Drawing.Color.Red,
                    StyleRunBold = true,
                    Indent = new WordIndent(10, 0),
                    ParagraphSpacing = new WordSpacing(6, 6),
                    KeepNext = true,
                });
            }

            using var document = WordprocessingDocument.Open(filename, false);
            // Selecting the descriptions puts them into the failure message; an empty list means
            // the style validates against the schema.
            Assert.Empty(new OpenXmlValidator().Validate(document).Select(error => error.Description));
        }
        finally
        {
            File.Delete(filename);
        }
    }

    [Fact]
    public void Default_message_provider_answers_with_the_default_button()
    {
        MessageManager.Initialize();

        // The default provider returns the default button, here the second of YesNo, which is No.
        Assert.Equal(JaltaliaDialogResult.No, MessageManager.Show("Continue?", "Question", JaltaliaMessageButtons.YesNo, JaltaliaMessageIcon.Question, JaltaliaMessageDefaultButton.Button2));
        // With true as its argument, CheckInitialized throws even after the parameterless
        // Initialize.
        Assert.Throws<InvalidOperationException>(() => MessageManager.CheckInitialized(true));
    }
}
