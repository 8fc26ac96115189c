using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using GalveTec.Core.RollSheet;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Rulo paftası için antet ailesi oluşturur: kapak ve sayfa antetleri şablonlardan çizilir, aile
/// geçici bir <c>.rfa</c> olarak kaydedilir ve dosyanın yolu döndürülür.
/// </summary>
public static class RollSheetFamilyBuilder
{
    /// <summary>Şablon çiziminin yazı tabanı merkez/orta hizalı yerleştiriliyor; burada yazının
    /// üst sınırı tabandan yazı yüksekliğinin %130'u kadar yukarıdadır.</summary>
    private const double BaselineToBoxTop = 1.3;

    /// <summary>
    /// Kullanıcının antet şablonları klasörü. Dosyalar eklentinin içine gömülmez: bunlar firmanın
    /// serbestçe düzenleyebildiği kaynaklardır. Aranan yerler sırayla: kullanıcı, ProgramData,
    /// eklenti klasörü (<see cref="TemplateCandidates"/>).
    /// </summary>
    public static string TemplateFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "GalveTec", "Templates", "RollSheet");

    /// <summary>
    /// Order is the search order: the per-user folder wins over ProgramData, which wins over the
    /// copy beside the add-in assembly.
    /// </summary>
    public static IReadOnlyList<string> TemplateCandidates(string fileName) =>
    [
        Path.Combine(TemplateFolder, fileName),
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "GalveTec", "Templates", "RollSheet", fileName),
        Path.Combine(Path.GetDirectoryName(typeof(RollSheetFamilyBuilder).Assembly.Location) ?? string.Empty,
            "Content", "Templates", "RollSheet", fileName),
    ];

    public static TitleBlockTemplate? LoadTemplate(string fileName) =>
        TryLoadTemplate(fileName, out _, out _);

    /// <summary>
    /// Bulunan şablon ile okunamayan şablon birbirine karıştırılmasın diye ikisi ayrı sonuç:
    /// dosya yoksa bakılan yerleri ve neden bulunamadığını açıklar (<paramref name="problem"/>);
    /// dosya var ama okunmuyorsa bu kez "bulunamadı" demez. Hangi bilgisayarın hangi dosyayı
    /// gördüğünü anlamak için dosyanın tam yolu (<paramref name="source"/>) çıktıda okutulur.
    /// </summary>
    public static TitleBlockTemplate? TryLoadTemplate(string fileName, out string? problem, out string? source)
    {
        source = null;
        var candidates = TemplateCandidates(fileName);
        // Only existence is checked here; a file that exists but fails to parse is reported
        // separately below instead of falling through to the next location.
        var path = candidates.FirstOrDefault(File.Exists);
        if (path is null)
        {
            problem = $"{fileName} bulunamadı. Bakılan yerler: {string.Join(" | ", candidates)}";
            return null;
        }

        try
        {
            problem = null;
            source = path;
            // Parse exceptions are caught below and turned into a message, so a broken template
            // yields null rather than stopping the build.
            return TitleBlockTemplate.Parse(File.ReadAllText(path));
        }
        catch (Exception exception)
        {
            problem = $"{fileName} okunamadı ({path}): {exception.GetType().Name} — {exception.Message}";
            return null;
        }
    }

    /// <param name="logoPath">Logo dosyası her bilgisayarda farklı yerde durduğu için şablonun
    /// içine yazılmaz: şablonda yalnız bir logo kutusu vardır, logo buraya yerleştirilir
    /// (<see cref="LogoPlacer"/>). Dosya yoksa yahut biçimi desteklenmiyorsa kutunun çizgileri
    /// olduğu gibi kalır.</param>
    /// <param name="coverTableRows">Kapak şablonundaki tabloya yazılacak satırlar.</param>
    public static string Build(
        Application application,
        string familyName,
        Roll roll,
        int rollWidthMm,
        TitleBlockTemplate? cover,
        TitleBlockTemplate? titleBlock,
        IReadOnlyDictionary<int, RollPageFields> pageFields,
        IReadOnlyDictionary<string, string> coverFields,
        string logoPath = "",
        IReadOnlyList<IReadOnlyDictionary<string, string>>? coverTableRows = null)
    {
        var templatePath = FindFamilyTemplate(application)
            ?? throw new FileNotFoundException("Antet aile şablonu (New Size metric.rft) bulunamadı.");

        // The family document is closed in the finally block on every path, including the throw
        // after a rolled-back commit.
        var family = application.NewFamilyDocument(templatePath);
        try
        {
            // Antet ailesinin çizimleri ailenin pafta görünümüne yapılır.
            var view = new FilteredElementCollector(family).OfClass(typeof(View))
                .Cast<View>()
                .First(v => !v.IsTemplate && v.ViewType == ViewType.DrawingSheet);

            string saved;
            using (var transaction = new Transaction(family, "GalveTec rulo"))
            {
                // Örtüşen kenarın üstüne kenar çizmek her zaman olur (iki sayfa bileşeninin aynı
                // segmenti); uyarılar sessizce silinir, düzen bozulmaz.
                var failures = transaction.GetFailureHandlingOptions();
                // The preprocessor deletes warnings and records errors, which then force a
                // rollback instead of a dialog.
                failures.SetFailuresPreprocessor(new QuietFailures());
                // İşlem geri alınırsa kalan hatalar da temizlensin.
                failures.SetClearAfterRollback(true);
                transaction.SetFailureHandlingOptions(failures);
                transaction.Start();
                var writer = new Writer(family, view, application.ShortCurveTolerance);
                // Must run before any page is drawn: it takes the first four curves in the family,
                // so later detail curves would be picked up and moved instead.
                writer.ReuseTemplateBorder(roll.Length, rollWidthMm);

                foreach (var page in roll.Pages)
                {
                    if (page.Kind == RollPageKind.Cover)
                    {
                        // A cover that cannot fit the roll width falls back to a bare frame
                        // rectangle, so the page is still outlined.
                        if (cover is not null && cover.CanFit(rollWidthMm))
                        {
                            // Kapak alanları ve tablosu doldurulur; sayfa ölçüsü şablondakinden
                            // büyükse kapak da büyür.
                            var stretched = cover.Fill(coverFields)
                                .FillTable(coverTableRows ?? Array.Empty<IReadOnlyDictionary<string, string>>())
                                .Stretch(rollWidthMm);
                            // The same check decides both whether lines inside the logo box are
                            // skipped and whether the logo is placed, keeping the box from ending
                            // up empty.
                            var logoInCover = HasLogo(logoPath);
                            writer.Draw(stretched, page.Bounds.X, page.Bounds.Top, logoInCover);
                            writer.Logo(stretched, page.Bounds.X, page.Bounds.Top, logoPath);
                        }
                        else
                        {
                            writer.Rectangle(page.Frame);
                        }

                        // A cover page gets no page frame or title block of its own; everything
                        // after this applies only to ordinary pages.
                        continue;
                    }

                    writer.Rectangle(page.Frame);
                    if (page.TitleBlock is { } tb)
                    {
                        // Antet sığıyorsa sayfanın alanlarıyla doldurulup alanın yüksekliğine
                        // uzatılır; sığmıyorsa yalnız alanın çerçevesi çizilir.
                        if (titleBlock is not null && titleBlock.CanFit(tb.Height))
                        {
                            // Pages with no entry in pageFields still get the template, unfilled,
                            // so their title block keeps its template text.
                            var filled = pageFields.TryGetValue(page.Number, out var fields)
                                ? titleBlock.Fill(fields.Values)
                                : titleBlock;
                            var stretched = filled.Stretch(tb.Height);
                            var logoInTitleBlock = HasLogo(logoPath);
                            writer.Draw(stretched, tb.X, tb.Top, logoInTitleBlock);
                            writer.Logo(stretched, tb.X, tb.Top, logoPath);
                        }
                        else
                        {
                            writer.Rectangle(tb);
                        }
                    }
                }

                // Commit exception atmıyor, dönen durumu denetlenmezse pafta boş aile
                // dosyasına düşüyor ve hata kullanıcıya söylenmiyordu.
                if (transaction.Commit() != TransactionStatus.Committed)
                {
                    // Hangi hatanın giderilemediğini söylemezse kullanıcı işlemin neden geri
                    // alındığını anlayamıyor: sebep son denetimde kaydedilmişti.
                    var reason = QuietFailures.LastErrors.Count == 0
                        ? string.Empty
                        : $" ({string.Join("; ", QuietFailures.LastErrors)})";
                    throw new InvalidOperationException(
                        $"Rulo antet ailesi oluşturulamadı: Revit aile işlemini geri aldı{reason}. " +
                        "Pafta oluşturulmadı.");
                }
            }

            // A fixed folder with OverwriteExistingFile means a build with the same familyName
            // replaces the earlier file.
            var directory = Path.Combine(Path.GetTempPath(), "GalveTec", "RollSheet");
            Directory.CreateDirectory(directory);
            saved = Path.Combine(directory, familyName + ".rfa");
            family.SaveAs(saved, new SaveAsOptions { OverwriteExistingFile = true });
            return saved;
        }
        finally
        {
            family.Close(false);
        }
    }

    private static bool HasLogo(string logoPath) =>
        logoPath.Length > 0 && File.Exists(logoPath) && LogoPlacer.KindOf(logoPath) != LogoKind.Unsupported;

    /// <summary>
    /// Önce Revit'in verdiği aile şablonu klasörü, sonra onun yanındaki English klasörü, en son
    /// sürüme göre ProgramData altındaki varsayılan yol denenir.
    /// </summary>
    private static string? FindFamilyTemplate(Application application)
    {
        var templatePath = application.FamilyTemplatePath;
        var candidates = new List<string>();
        if (!string.IsNullOrEmpty(templatePath))
        {
            candidates.Add(Path.Combine(templatePath, "Titleblocks", "New Size metric.rft"));
            var parent = Path.GetDirectoryName(templatePath.TrimEnd(Path.DirectorySeparatorChar));
            if (parent is not null)
                candidates.Add(Path.Combine(parent, "English", "Titleblocks", "New Size metric.rft"));
        }

        // Last-resort default English install path, built from the running Revit version number.
        candidates.Add($@"C:\ProgramData\Autodesk\RVT {application.VersionNumber}\Family Templates\English\Titleblocks\New Size metric.rft");
        return candidates.FirstOrDefault(File.Exists);
    }

    private sealed class QuietFailures : IFailuresPreprocessor
    {
        /// <summary>Son denetimde giderilemeyen hatalar; commit hatası kullanıcıya bunları
        /// açıklayabilsin diye saklanır.</summary>
        public static List<string> LastErrors { get; } = [];

        public FailureProcessingResult PreprocessFailures(FailuresAccessor accessor)
        {
            // Cleared on every call so the commit message reports only the errors of the last
            // check.
            LastErrors.Clear();
            var messages = accessor.GetFailureMessages();
            // Nothing to handle: let Revit go on with its normal processing.
            if (messages.Count == 0)
                return FailureProcessingResult.Continue;

            var hasError = false;
            foreach (var message in messages)
            {
                if (message.GetSeverity() == FailureSeverity.Warning)
                {
                    accessor.DeleteWarning(message);
                    continue;
                }

                hasError = true;
                LastErrors.Add(message.GetDescriptionText());
            }

            // Any error rolls the whole transaction back; with only warnings, all of them are
            // already deleted and the commit goes ahead.
            return hasError ? FailureProcessingResult.ProceedWithRollBack : FailureProcessingResult.ProceedWithCommit;
        }
    }

    private sealed class Writer
    {
        public Writer(Document family, View view, double shortCurveTolerance)
        {
            _family = family;
            _view = view;
            _shortCurveTolerance = shortCurveTolerance;

            // The first text type in the family is the base from which every new text type is
            // duplicated, so the family must hold at least one.
            _baseTextType = new FilteredElementCollector(_family).OfClass(typeof(TextNoteType)).Cast<TextNoteType>().First();
        }

        private readonly Document _family;
        private readonly View _view;
        /// <summary>Revit'in <c>NewDetailCurve</c> için verdiği alt sınır; bu değerden kısa
        /// çizgiler çizilmez.</summary>
        private readonly double _shortCurveTolerance;
        private readonly Dictionary<string, ElementId> _textTypes = new();
        private readonly TextNoteType _baseTextType;

        private static XYZ Point(double xMm, double yMm) => new(UnitConversion.MmToFeet(xMm), UnitConversion.MmToFeet(yMm), 0);

        // Şablonun hazır çizgileri rulo ölçüsündeki sayfa sınırına taşınır; eksik kalan kenarlar
        // yeniden çizilir.
        public void ReuseTemplateBorder(double lengthMm, double heightMm)
        {
            // Template coordinates run with Y upward from the lower-left corner at the origin; the
            // four corners are in order so each edge joins corner i to corner i+1.
            var corners = new[]
            {
                Point(0, 0), Point(lengthMm, 0), Point(lengthMm, heightMm), Point(0, heightMm),
            };

            var curves = new FilteredElementCollector(_family).OfClass(typeof(CurveElement)).Cast<CurveElement>().ToList();
            for (var i = 0; i < 4; i++)
            {
                var line = Autodesk.Revit.DB.Line.CreateBound(corners[i], corners[(i + 1) % 4]);
                // Existing curves are reused by index in collector order, which is not tied to
                // their position; a family with fewer than four curves has the missing edges drawn
                // new.
                if (i < curves.Count)
                    curves[i].SetGeometryCurve(line, false);
                else
                    _family.FamilyCreate.NewDetailCurve(_view, line);
            }
        }

        public void Line(double x1, double y1, double x2, double y2)
        {
            // Revit'in kısa çizgi sınırından kısa çizgiler uyarı ürettiği için atlanır.
            var start = Point(x1, y1);
            var end = Point(x2, y2);
            // Curves shorter than Revit's tolerance would make NewDetailCurve fail or warn, so
            // they are skipped; a zero-length edge of a flat rectangle vanishes this way.
            if (start.DistanceTo(end) < _shortCurveTolerance)
                return;

            _family.FamilyCreate.NewDetailCurve(_view, Autodesk.Revit.DB.Line.CreateBound(start, end));
        }

        public void Logo(TitleBlockTemplate template, double originX, double originTop, string logoPath)
        {
            var logoBox = template.LogoBox;
            if (logoBox is null || logoPath.Length == 0)
                return;

            try
            {
                LogoPlacer.Place(_family, _view, logoBox, originX, originTop, logoPath);
            }
            catch (Exception)
            {
                // Logonun bozuk olması yahut Revit'in o biçimde çizgi/bölge üretememesi plakayı
                // düşürmemeli: asıl olan sayfa bilgileri.
            }
        }

        public void Rectangle(Rect2D r)
        {
            Line(r.X, r.Y, r.Right, r.Y);
            Line(r.Right, r.Y, r.Right, r.Top);
            Line(r.Right, r.Top, r.X, r.Top);
            Line(r.X, r.Top, r.X, r.Y);
        }

        public void Draw(TitleBlockTemplate template, double originX, double originTop, bool logoWillBePlaced = false)
        {
            // Logo yerleştirilecekse logo kutusunun içinde kalan çizgiler çizilmez.
            var box = logoWillBePlaced ? template.LogoBox : null;
            foreach (var line in template.Lines)
            {
                // A line is skipped only when both ends lie inside the logo box; lines crossing
                // its border are still drawn.
                if (box is not null && Inside(line.X1, line.D1, box) && Inside(line.X2, line.D2, box))
                    continue;

                // Template depth D is measured downward from the top, so it is subtracted from
                // originTop to give sheet Y.
                Line(originX + line.X1, originTop - line.D1, originX + line.X2, originTop - line.D2);
            }

            // Yazılar hepsi çizildikten sonra, ölçülebilir olduklarında, kendi hücrelerine sığıyor
            // mu bakılıp gerekirse daraltılıyor: 9 mm ile 49 karakter bir satıra sığmıyordu.
            var placed = new List<(TextNote Note, TemplateText Text, TemplateCell Cell)>();
            foreach (var text in template.Texts)
            {
                if (string.IsNullOrWhiteSpace(text.Text))
                    continue;

                var options = new TextNoteOptions(TextType(text))
                {
                    HorizontalAlignment = text.Align switch
                    {
                        TemplateAlign.Center => HorizontalTextAlignment.Center,
                        TemplateAlign.Right => HorizontalTextAlignment.Right,
                        _ => HorizontalTextAlignment.Left,
                    },
                };

                // Taban çizgili yazılar kendi X'inden, diğerleri hizalamaya göre kutunun solundan,
                // ortasından veya sağından yerleştirilir.
                var textX = text.Baseline
                    ? text.X
                    : text.Align switch
                    {
                        TemplateAlign.Center => text.X + text.Width / 2.0,
                        TemplateAlign.Right => text.X + text.Width,
                        _ => text.X,
                    };

                // For a baseline text with height 2.5 the note is placed 3.25 mm above the
                // baseline, because the note is positioned by its box top.
                var textTop = text.Baseline ? text.D - text.Height * BaselineToBoxTop : text.D;
                var note = TextNote.Create(_family, _view.Id, Point(originX + textX, originTop - textTop),
                    text.Text.TrimEnd(), options);
                var (centerX, centerY) = TemplateCells.Anchor(text);
                // Texts with no enclosing cell are placed as drawn and are neither narrowed nor
                // shifted.
                var cell = TemplateCells.Find(template.Lines, centerX, centerY);
                if (cell is not null)
                    placed.Add((note, text, cell.Value));
            }

            FitIntoCells(placed, originX, originTop);
        }

        /// <summary>
        /// Hücresine sığmayan yazının genişlik faktörü daraltılır, ardından her yazı hücresinin
        /// içine kaydırılır.
        /// </summary>
        private void FitIntoCells(List<(TextNote Note, TemplateText Text, TemplateCell Cell)> placed,
            double originX, double originTop)
        {
            // Regeneration and measuring are skipped when nothing needs fitting.
            if (placed.Count == 0)
                return;

            // Ölçmeden önce yazıların sınırları güncellensin.
            _family.Regenerate();

            var resized = false;
            foreach (var (note, text, cell) in placed)
            {
                var box = Measure(note, originX, originTop);
                if (box is not { } measured)
                    continue;

                // 0.6 is passed to Fit as its fourth argument on both passes, so the scale here
                // and the shift below are worked out with the same value.
                var factor = TemplateCells.Fit(cell, measured.Left, measured.Top,
                    measured.Right, measured.Bottom, 0.6).Scale;
                if (factor < 0.999)
                {
                    // Genişlik 1/20 adıma aşağı yuvarlanıyor: rastgele sayıda farklı yazı türü türemesin.
                    note.ChangeTypeId(TextType(text, Math.Floor(factor * 20) / 20));
                    resized = true;
                }
            }

            // Bounds must be remeasured after a type change, so regeneration is needed before the
            // shift pass reads them.
            if (resized)
                _family.Regenerate();

            foreach (var (note, _, cell) in placed)
            {
                var box = Measure(note, originX, originTop);
                if (box is not { } measured)
                    continue;

                var (shiftMm, dropMm, _) = TemplateCells.Fit(cell, measured.Left, measured.Top,
                    measured.Right, measured.Bottom, 0.6);
                // Shifts under 0.01 mm are ignored to avoid needless moves. dropMm is downward in
                // template terms, so it is negated for sheet Y.
                if (Math.Abs(shiftMm) > 0.01 || Math.Abs(dropMm) > 0.01)
                    ElementTransformUtils.MoveElement(_family, note.Id,
                        new XYZ(UnitConversion.MmToFeet(shiftMm), UnitConversion.MmToFeet(-dropMm), 0));
            }
        }

        /// <summary>Yazının yerleşmiş sınırı şablon koordinatında (mm, üstten aşağı) ölçülür.</summary>
        private (double Left, double Top, double Right, double Bottom)? Measure(TextNote note,
            double originX, double originTop)
        {
            // The bounding box is null until the note has been regenerated in this view, and such
            // notes are left where they are.
            var box = note.get_BoundingBox(_view);
            return box is null
                ? null
                : (UnitConversion.FeetToMm(box.Min.X) - originX, originTop - UnitConversion.FeetToMm(box.Max.Y),
                    UnitConversion.FeetToMm(box.Max.X) - originX, originTop - UnitConversion.FeetToMm(box.Min.Y));
        }

        private static bool Inside(double x, double d, TemplateBox b) =>
            x >= b.X - 0.01 && x <= b.X + b.Width + 0.01 && d >= b.D - 0.01 && d <= b.Bottom + 0.01;

        private ElementId TextType(TemplateText text, double widthFactor = 1)
        {
            // Heights are rounded to 0.1 mm, so 2.48 and 2.52 share the 2.5 type.
            var size = Math.Round(text.Height, 1);
            // Daraltılmış yazılar kendi genişlik faktörüyle ayrı bir tür alır.
            var segment = widthFactor < 0.999 ? $" G{widthFactor:0.00}" : string.Empty;
            // Tür adı yazı tipi, boyut, kalınlık ve genişlikten kurulur; aynı tür bir kez üretilir.
            var key = $"GalveTec {text.Font} {size:0.0}{(text.Bold ? " K" : string.Empty)}{segment}";
            if (_textTypes.TryGetValue(key, out var existing))
                return existing;

            var type = (TextNoteType)_baseTextType.Duplicate(key);
            type.get_Parameter(BuiltInParameter.TEXT_SIZE)!.Set(UnitConversion.MmToFeet(size));
            type.get_Parameter(BuiltInParameter.TEXT_FONT)!.Set(text.Font);
            type.get_Parameter(BuiltInParameter.TEXT_BACKGROUND)!.Set(1);                              // Saydam arka plan
            // Bold, color and width scale use ?. because not every text type is sure to expose
            // these parameters; size, font and background are required.
            type.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD)?.Set(text.Bold ? 1 : 0);             // Kalın Yazı
            type.get_Parameter(BuiltInParameter.LINE_COLOR)?.Set(0.0);                                 // Yazı Rengi 0,0,0
            if (widthFactor < 0.999)
                type.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE)?.Set(widthFactor);              // Genişlik Faktörü

            _textTypes[key] = type.Id;
            return type.Id;
        }
    }
}
