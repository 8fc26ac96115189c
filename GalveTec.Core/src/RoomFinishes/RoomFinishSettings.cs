/*
 * Holds the options for filling room floor, wall and ceiling finishes: the floor target parameter,
 * whether filled values are kept, the room scope, plan hatching, rule text, material hatch
 * patterns and per-name overrides. A new instance starts from the built-in rule text and pattern
 * list, with empty override and tag lists. Project, TagTypes and TagChoices are marked JsonIgnore,
 * so JSON serialization carries only the other members.
 */
using System.Collections.Generic;
using GalveTec.Contracts.Commands;
using System.Text.Json.Serialization;

namespace GalveTec.Core.RoomFinishes
{
    public sealed class RoomFinishSettings
    {
        public RoomFinishSettings()
        {
            Rules = DefaultRules;
            // DefaultPatterns builds a new list on each call, so separate settings instances never
            // share or change one another's pattern list.
            Patterns = DefaultPatterns();
            // Starts empty; RoomFinishTable.Edit adds one entry the first time a room name is
            // edited by hand.
            Overrides = new List<FinishOverride>();
            TagChoices = new List<RoomFinishTagChoice>();
            TagTypes = new List<RoomFinishTagType>();
        }

        [SettingLabel("Döşeme değerinin yazılacağı parametre",
            "Parameter to write the floor value to")]
        public FloorFinishTarget FloorTarget { get; set; }

        [SettingLabel("Dolu değerleri koru", "Keep filled values")]
        public bool OnlyEmpty { get; set; }

        /// <summary>
        /// Tüm mahaller vs yalnız seçili.
        /// </summary>
        [SettingLabel("Yalnızca seçili mahaller", "Only selected rooms")]
        public bool OnlySelected { get; set; }

        [SettingLabel("Planda kaplama taraması", "Finish hatch in plan")]
        public FinishHatchMode HatchMode { get; set; }

        [JsonIgnore]
        public RoomFinishProject Project { get; set; }

        /// <summary>
        /// Each line maps comma-separated room names to floor, wall and ceiling values separated by
        /// '|'. Per the Rules label, an empty field leaves that finish untouched, so the balcony
        /// line sets only a floor and the elevator line sets nothing. Lines starting with '#' head
        /// each group.
        /// </summary>
        public const string DefaultRules =
            "# Islak hacimler\n" +
            "BANYO, E.BANYO, EBEVEYN BANYO, WC, TUVALET, LAVABO, DUŞ : SERAMİK | FAYANS | BOYA\n" +
            "ÇAMAŞIR, ÇAMAŞIRHANE : SERAMİK | FAYANS | BOYA\n" +
            "MUTFAK : SERAMİK | BOYA | BOYA\n" +
            "\n" +
            "# Yaşam hacimleri\n" +
            "SALON, OTURMA ODASI, YEMEK ODASI : PARKE | BOYA | BOYA\n" +
            "E.Y.ODASI, EBEVEYN YATAK ODASI, YATAK ODASI, ÇOCUK ODASI, ÇALIŞMA ODASI, ODA : PARKE | BOYA | BOYA\n" +
            "\n" +
            "# Sirkülasyon\n" +
            "MERDİVEN HOLÜ, MERDİVEN, SAHANLIK : SERAMİK | BOYA | BOYA\n" +
            "ANTRE, HOL, KORİDOR, VESTİYER, GİRİŞ : SERAMİK | BOYA | BOYA\n" +
            "\n" +
            "# Dış hacimler — boş alan: kural dokunmaz, etikette satır çıkmaz\n" +
            "BALKON, FRANSIZ BALKON, TERAS : SERAMİK | |\n" +
            "\n" +
            "# Ortak ve teknik hacimler\n" +
            "SU DEPOSU, KAZAN DAİRESİ, JENERATÖR, TESİSAT, SIĞINAK : ŞAP | SIVA | SIVA\n" +
            "OTOPARK, GARAJ : ŞAP | SIVA | SIVA\n" +
            "ASANSÖR, ŞAFT, BACA : | |\n" +
            "\n" +
            "# Depolama\n" +
            "KİLER, DEPO, ARDİYE : SERAMİK | BOYA | BOYA\n" +
            "\n" +
            "# Ticari\n" +
            "DÜKKAN, MAĞAZA : SERAMİK | BOYA | BOYA";

        [SettingLabel("Kurallar — AD, AD : DÖŞEME | DUVAR | TAVAN (boş alan dokunulmaz)",
            "Rules — NAME, NAME : FLOOR | WALL | CEILING (empty field is left untouched)", Multiline = true)]
        public string Rules { get; set; }

        /// <summary>
        /// RoomFinishTable skips entries with a blank normalized material, keeps the first entry
        /// when materials normalize alike, and also lists every material as a floor choice.
        /// </summary>
        public List<FinishPattern> Patterns { get; set; }

        [JsonIgnore]
        public List<RoomFinishTagType> TagTypes { get; set; }

        [JsonIgnore]
        public List<RoomFinishTagChoice> TagChoices { get; set; }

        public static List<FinishPattern> DefaultPatterns()
        {
            return new List<FinishPattern>
            {
                new FinishPattern { Material = "PARKE", Hatch = FinishHatch.Lines },
                new FinishPattern { Material = "LAMİNAT", Hatch = FinishHatch.Lines },
                new FinishPattern { Material = "SERAMİK", Hatch = FinishHatch.Grid },
                new FinishPattern { Material = "MERMER", Hatch = FinishHatch.CrossLines },
                new FinishPattern { Material = "HALI", Hatch = FinishHatch.Woven },
                new FinishPattern { Material = "ŞAP", Hatch = FinishHatch.Dots },
                new FinishPattern { Material = "BETON", Hatch = FinishHatch.Dots },
            };
        }

        /// <summary>
        /// Each entry holds all three fields for one room name, matched by normalized name;
        /// RoomFinishTable.ResetToRule removes every entry matching a row.
        /// </summary>
        public List<FinishOverride> Overrides { get; set; }
    }
}
