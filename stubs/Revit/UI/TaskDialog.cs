// Stand-in for the Revit API (Autodesk.Revit.UI TaskDialog and its enums): plain in-memory model, not Revit.
//
// There is no screen, so Show() does not wait for anyone. Its answer is TaskDialog.DefaultResult when a host or
// test has set it; otherwise what pressing Enter would give: the DefaultButton, else the first command link, else
// the first common button in the order Ok, Yes, No, Cancel, Retry, Close (Close when there is none).
// Every dialog shown is recorded in TaskDialog.History (title, text, answer) and, while TaskDialog.Print is true
// (the default), written to the console so that a host shows it.
namespace Autodesk.Revit.UI;

public class TaskDialog
{
    static readonly object Gate = new();
    static readonly List<(string Title, string Text, TaskDialogResult Result)> ShownDialogs = [];
    static readonly (TaskDialogCommonButtons Button, TaskDialogResult Result)[] ButtonOrder =
    [
        (TaskDialogCommonButtons.Ok, TaskDialogResult.Ok), (TaskDialogCommonButtons.Yes, TaskDialogResult.Yes),
        (TaskDialogCommonButtons.No, TaskDialogResult.No), (TaskDialogCommonButtons.Cancel, TaskDialogResult.Cancel),
        (TaskDialogCommonButtons.Retry, TaskDialogResult.Retry), (TaskDialogCommonButtons.Close, TaskDialogResult.Close),
    ];

    readonly List<(TaskDialogCommandLinkId Id, string Text)> _commandLinks = [];

    public TaskDialog(string title) { Title = title; }

    public static TaskDialogResult? DefaultResult { get; set; }
    public static bool Print { get; set; } = true;

    public static IReadOnlyList<(string Title, string Text, TaskDialogResult Result)> History
    {
        get { lock (Gate) return ShownDialogs.ToList(); }
    }

    public string Title { get; set; }
    public string MainInstruction { get; set; } = "";
    public string MainContent { get; set; } = "";
    public TaskDialogCommonButtons CommonButtons { get; set; }
    public TaskDialogResult DefaultButton { get; set; }

    public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => _commandLinks.Add((id, mainContent));

    public static TaskDialogResult Show(string title, string mainInstruction) =>
        new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = TaskDialogCommonButtons.Close }.Show();

    public TaskDialogResult Show()
    {
        var result = DefaultResult ?? EnterAnswer();
        var text = string.Join(Environment.NewLine, new[] { MainInstruction, MainContent }
            .Concat(_commandLinks.Select(link => $"[{link.Id}] {link.Text}"))
            .Where(line => !string.IsNullOrEmpty(line)));
        lock (Gate)
            ShownDialogs.Add((Title, text, result));
        if (Print)
            Console.WriteLine($"[TaskDialog] {Title}{Environment.NewLine}{text}{Environment.NewLine}-> {result}");
        return result;
    }

    TaskDialogResult EnterAnswer()
    {
        if (DefaultButton != TaskDialogResult.None)
            return DefaultButton;
        if (_commandLinks.Count > 0)
            return (TaskDialogResult)_commandLinks[0].Id;
        foreach (var (button, result) in ButtonOrder)
            if (CommonButtons.HasFlag(button))
                return result;
        return TaskDialogResult.Close;
    }
}

public enum TaskDialogResult
{
    None = 0,
    Ok = 1,
    Cancel = 2,
    Retry = 4,
    Yes = 6,
    No = 7,
    Close = 8,
    CommandLink1 = 1001,
    CommandLink2 = 1002,
    CommandLink3 = 1003,
    CommandLink4 = 1004,
}

[Flags]
public enum TaskDialogCommonButtons
{
    None = 0,
    Ok = 1,
    Yes = 2,
    No = 4,
    Cancel = 8,
    Retry = 16,
    Close = 32,
}

public enum TaskDialogCommandLinkId
{
    CommandLink1 = 1001,
    CommandLink2 = 1002,
    CommandLink3 = 1003,
    CommandLink4 = 1004,
}
