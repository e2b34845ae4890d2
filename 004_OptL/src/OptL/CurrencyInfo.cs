/*
 * Describes each traded instrument with the names, section numbers, multipliers, strike step and
 * price precision used when reading bulletin data and printing futures prices. The static
 * constructor builds AvailableCurrencyInfoList once, before the type is first used. Each property
 * has a private setter that only the constructor calls, so an instance cannot be changed from
 * outside the class. The System.ComponentModel attributes give each property a display name,
 * description and category for property-grid display, with categories numbered 1 and 4.
 * FormatFuturesPrice uses FuturesPrecision to fix the number of decimals shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace OptL {
    public class CurrencyInfo {
        /// <summary>
        /// Filled by the static constructor in the order the entries are added there; the private
        /// setter lets only this class replace the list, while the list object itself is handed out
        /// as is.
        /// </summary>
        public static List<CurrencyInfo> AvailableCurrencyInfoList { get; private set; }
        /// <summary>
        /// Backing fields for the properties below; in this class only the constructor writes them,
        /// through the private setters.
        /// </summary>
        private string _ForexName;
        private string _FuturesTicker;
        private bool _IsReverse;
        private int _FuturesPrecision;
        private string _CallContractName;
        private string _PutContractName;
        private int _CallSection;
        private int _PutSection;
        private int _FutSection;
        private string _FuturesName;
        private decimal _StrikeMultiplier;
        private int _StrikeStep;
        private decimal _SettPriceMultiplier;
        private decimal _ForwardPointsMultiplier;

        /// <summary>
        /// A property grid shows the Description, DisplayName and Category attributes for this
        /// property; ParenthesizePropertyName makes it show the name in parentheses, which puts it
        /// first when properties are sorted by name.
        /// </summary>
        [Description("Название этого торгового инструмента на форекс")]
        [System.ComponentModel.ParenthesizePropertyName]
        [DisplayName("Forex название")]
        [Category("1. Общие")]
        public string ForexName {
            get { return _ForexName; }
            private set { _ForexName = value; }
        }

        [Description("Постоянная часть тикера фьючерса для этого торгового инструмента")]
        [DisplayName("Тикер фьючерса")]
        [Category("1. Общие")]
        public string FuturesTicker {
            get { return _FuturesTicker; }
            private set { _FuturesTicker = value; }
        }

        /// <summary>
        /// IsReverse is true for the CAD, JPY and CHF entries and false for the others.
        /// </summary>
        [Category("1. Общие")]
        [DisplayName("Обратная пара")]
        [Description("Если True (истина), то это обратная пара (как USDCAD), иначе False (как GBPUSD).")]
        public bool IsReverse {
            get { return _IsReverse; }
            private set { _IsReverse = value; }
        }

        /// <summary>
        /// FuturesPrecision sets how many zeros follow the decimal point in the format used by
        /// FormatFuturesPrice; the entries use 2, 3, 4 or 6.
        /// </summary>
        [Description("Кол-во знаков после запятой в котировке фьючерса")]
        [Category("1. Общие")]
        [DisplayName("Точность фьючерса")]
        public int FuturesPrecision {
            get { return _FuturesPrecision; }
            private set { _FuturesPrecision = value; }
        }

        /// <summary>
        /// The call and put names are matched as plain strings, so they must stay exactly as
        /// written in each entry below.
        /// </summary>
        [Description("Название контракта CALL в DailyBulletin")]
        [Category("4. PDF")]
        [DisplayName("Контракт CALL")]
        public string CallContractName {
            get { return _CallContractName; }
            private set { _CallContractName = value; }
        }

        [Description("Название контракта PUT в DailyBulletin")]
        [Category("4. PDF")]
        [DisplayName("Контракт PUT")]
        public string PutContractName {
            get { return _PutContractName; }
            private set { _PutContractName = value; }
        }

        /// <summary>
        /// Section numbers are plain ints, and one number can serve several roles: some entries put
        /// calls, puts and futures in one section, and some entries share numbers with others.
        /// </summary>
        [Description("Код секции, содержащей контракты CALL в DailyBulletin")]
        [DisplayName("Секция CALL")]
        [Category("4. PDF")]
        public int CallSection {
            get { return _CallSection; }
            private set { _CallSection = value; }
        }

        [Category("4. PDF")]
        [DisplayName("Секция PUT")]
        [Description("Код секции, содержащей контракты PUT в DailyBulletin")]
        public int PutSection {
            get { return _PutSection; }
            private set { _PutSection = value; }
        }

        [DisplayName("Секция фьючерсов")]
        [Description("Код секции, содержащей фьючерсы в DailyBulletin")]
        [Category("4. PDF")]
        public int FutSection {
            get { return _FutSection; }
            private set { _FutSection = value; }
        }

        [Category("4. PDF")]
        [Description("Название раздела с фьючерсами в DailyBulletin")]
        [DisplayName("Фьючерс")]
        public string FuturesName {
            get { return _FuturesName; }
            private set { _FuturesName = value; }
        }

        /// <summary>
        /// The multipliers are decimal, so values such as 0.001 and 0.00001 are held exactly rather
        /// than as binary fractions.
        /// </summary>
        [Description("Значение, на которое нужно умножить страйк, чтобы получить его цену в пипках.")]
        [DisplayName("Множитель страйка")]
        [Category("4. PDF")]
        public decimal StrikeMultiplier {
            get { return _StrikeMultiplier; }
            private set { _StrikeMultiplier = value; }
        }

        /// <summary>
        /// StrikeStep is an int; the entries use 5, 10, 25 or 50.
        /// </summary>
        [Description("Значение, которое нужно прибавить к страйку, чтобы получить следующий страйк.")]
        [Category("4. PDF")]
        [DisplayName("Шаг страйков")]
        public int StrikeStep {
            get { return _StrikeStep; }
            private set { _StrikeStep = value; }
        }

        [Category("4. PDF")]
        [Description("Значение, на которое нужно умножить премию, чтобы получить её цену в пипках.")]
        [DisplayName("Множитель премии")]
        public decimal SettPriceMultiplier {
            get { return _SettPriceMultiplier; }
            private set { _SettPriceMultiplier = value; }
        }

        /// <summary>
        /// Filled from the constructor parameter named spotMultiplier, which is the only place it
        /// is set.
        /// </summary>
        [Category("4. PDF")]
        [Description("Значение, на которое нужно умножить froward points, чтобы перевести его в кол-во пипок (4 знака).")]
        [DisplayName("Множитель forward points")]
        public decimal ForwardPointsMultiplier {
            get { return _ForwardPointsMultiplier; }
            private set { _ForwardPointsMultiplier = value; }
        }

        public string FormatFuturesPrice(decimal price) {
            // Builds a format of "0." and FuturesPrecision zeros: precision 4 gives "0.0000", so
            // 1.2345678 prints as "1.2346". The invariant culture keeps a dot as the decimal
            // separator whatever the current culture is.
            return price.ToString("0."+new String('0',FuturesPrecision),System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies each argument into its property; the parameters are not in property order, and
        /// spotMultiplier ends up in ForwardPointsMultiplier. No argument is checked.
        /// </summary>
        public CurrencyInfo(string forexName, string FuturesTicker, string callContractName, string putContractName, string futuresName, int callSection, int putSection, int futSection, decimal strikeMultiplier, int strikeStep, decimal settPriceMultiplier, decimal spotMultiplier,bool isReverse,int FuturesPrecision) {
            ForexName = forexName;
            // The parameter has the same name as the property, so this is needed; without it the
            // parameter would be assigned to itself. The same holds for FuturesPrecision below.
            this.FuturesTicker = FuturesTicker;
            CallSection = callSection;
            PutSection = putSection;
            FutSection = futSection;
            CallContractName = callContractName;
            PutContractName = putContractName;
            FuturesName = futuresName;
            StrikeMultiplier = strikeMultiplier;
            StrikeStep = strikeStep;
            SettPriceMultiplier = settPriceMultiplier;
            ForwardPointsMultiplier = spotMultiplier;
            IsReverse = isReverse;
            this.FuturesPrecision = FuturesPrecision;
        }

        /// <summary>
        /// Runs once, before the first access to the type, and adds the entries in list order;
        /// every argument is named, so the call does not depend on parameter order.
        /// </summary>
        static CurrencyInfo() {
            AvailableCurrencyInfoList = new List<CurrencyInfo>();
            // Calls and futures share section 27 while puts use 28; with precision 4 a price of
            // 1.2345678 prints as "1.2346".
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "GBP",
                FuturesTicker: "6B",
                callContractName: "BRIT PND CALL",
                putContractName: "BRIT PND PUT",
                futuresName: "BRIT PND FUT",
                callSection: 27,
                putSection: 28,
                futSection: 27,
                strikeMultiplier: 0.001M,
                strikeStep: 5,
                settPriceMultiplier: 0.01M,
                spotMultiplier: 0.0001M,
                isReverse: false,
                FuturesPrecision:4
                ));
            // Calls, puts and futures all use section 39, and both the strike and the premium
            // multiplier are 0.001.
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "EUR",
                FuturesTicker: "6E",
                callContractName: "EURO FX CALL",
                putContractName: "EURO FX PUT",
                futuresName: "EURO FX FUT",
                callSection: 39,
                putSection: 39,
                futSection: 39,
                strikeMultiplier: 0.001M,
                strikeStep: 5,
                settPriceMultiplier: 0.001M,
                spotMultiplier: 0.0001M,
                isReverse: false,
                FuturesPrecision: 4
                ));
            // Marked reverse; calls and puts sit in separate sections, 29 and 30, and the futures
            // section is 39.
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "CAD",
                FuturesTicker: "6C",
                callContractName: "CANADA DLR CALL",
                putContractName: "CANADA DLR PUT",
                futuresName: "CANADA DLR FUT",
                callSection: 29,
                putSection: 30,
                futSection: 39,
                strikeMultiplier: 0.001M,
                strikeStep: 5,
                settPriceMultiplier: 0.01M,
                spotMultiplier: 0.0001M,
                isReverse: true,
                FuturesPrecision: 4
                ));
            // All three sections are 38; apart from names and sections, the values match the GBP
            // entry.
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "AUD",
                FuturesTicker: "6A",
                callContractName: "AUST DLR CALL",
                putContractName: "AUST DLR PUT",
                futuresName: "AUST DLR FUT",
                callSection: 38,
                putSection: 38,
                futSection: 38,
                strikeMultiplier: 0.001M,
                strikeStep: 5,
                settPriceMultiplier: 0.01M,
                spotMultiplier: 0.0001M,
                isReverse: false,
                FuturesPrecision: 4
                ));
            // Precision 6 gives the format "0.000000", so 0.0091 prints as "0.009100". Its forward
            // points multiplier is 0.01, against 0.0001 in the other currency entries.
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "JPY",
                FuturesTicker: "6J",
                callContractName: "JAPAN YEN CALL",
                putContractName: "JAPAN YEN PUT",
                futuresName: "JAPAN YEN FUT",
                callSection: 33,
                putSection: 34,
                futSection: 33,
                strikeMultiplier: 0.00001M,
                strikeStep: 5,
                settPriceMultiplier: 0.0001M,
                spotMultiplier: 0.01M,
                isReverse: true,
                FuturesPrecision: 6
                ));
            // Marked reverse, with calls and futures in 35 and puts in 36; the numeric values
            // match the CAD entry.
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "CHF",
                FuturesTicker: "6S",
                callContractName: "SWISS FRNC CALL",
                putContractName: "SWISS FRNC PUT",
                futuresName: "SWISS FRNC FUT",
                callSection: 35,
                putSection: 36,
                futSection: 35,
                strikeMultiplier: 0.001M,
                strikeStep: 5,
                settPriceMultiplier: 0.01M,
                spotMultiplier: 0.0001M,
                isReverse: true,
                FuturesPrecision: 4
                ));
            // GOLD and SILVER both use section 64 for options and 62 for futures; they differ in
            // names, strike multiplier, strike step, forward points multiplier and precision.
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "GOLD",
                FuturesTicker: "GC",
                callContractName: "OG CALL",
                putContractName: "OG PUT",
                futuresName: "COMEX GOLD FUTURES",
                callSection: 64,
                putSection: 64,
                futSection: 62,
                strikeMultiplier: 1M,
                strikeStep: 5,
                settPriceMultiplier: 1M,
                spotMultiplier: 1M,
                isReverse: false,
                FuturesPrecision: 2
                ));
            // Strike step 25 and precision 3, so a price of 24.5 prints as "24.500".
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "SILVER",
                FuturesTicker: "SI",
                callContractName: "SO CALL",
                putContractName: "SO PUT",
                futuresName: "COMEX SILVER FUTURES",
                callSection: 64,
                putSection: 64,
                futSection: 62,
                strikeMultiplier: 0.01M,
                strikeStep: 25,
                settPriceMultiplier: 1M,
                spotMultiplier: 0.01M,
                isReverse: false,
                FuturesPrecision: 3
                ));
            // Premium multiplier 0.1, the same as SOYBEAN and WHEAT; precision 2 prints 4.5 as
            // "4.50".
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
               forexName: "Corn",
               FuturesTicker: "ZC",
               callContractName: "CORN CALL",
               putContractName: "CORN PUT",
               futuresName: "CORN FUTURES",
               callSection: 56,
               putSection: 56,
               futSection: 56,
               strikeMultiplier: 1M,
               strikeStep: 5,
               settPriceMultiplier: 0.1M,
               spotMultiplier: 1M,
               isReverse: false,
               FuturesPrecision: 2
               ));
            // SOYBEAN and WHEAT both use section 57 for everything; apart from names they differ
            // only in strike step, 10 against 5.
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "SOYBEAN",
                FuturesTicker: "ZS",
                callContractName: "SOYBEAN CALL",
                putContractName: "SOYBEAN PUT",
                futuresName: "SOYBEAN FUTURES",
                callSection: 57,
                putSection: 57,
                futSection: 57,
                strikeMultiplier: 1M,
                strikeStep: 10,
                settPriceMultiplier: 0.1M,
                spotMultiplier: 1M,
                isReverse: false,
                FuturesPrecision: 2
                ));
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "WHEAT",
                FuturesTicker: "ZW",
                callContractName: "WHEAT CALL",
                putContractName: "WHEAT PUT",
                futuresName: "WHEAT FUT",
                callSection: 57,
                putSection: 57,
                futSection: 57,
                strikeMultiplier: 1M,
                strikeStep: 5,
                settPriceMultiplier: 0.1M,
                spotMultiplier: 1M,
                isReverse: false,
                FuturesPrecision: 2
                ));
            // Crude Oil and Natural Gas both use section 63 and a strike step of 50; they differ
            // in strike multiplier, 0.01 against 0.001, and in precision, 2 against 3.
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
               forexName: "Crude Oil",
               FuturesTicker: "CL",
               callContractName: "LO CALL",
               putContractName: "LO PUT",
               futuresName: "LO FUT",
               callSection: 63,
               putSection: 63,
               futSection: 63,
               strikeMultiplier: 0.01M,
               strikeStep: 50,
               settPriceMultiplier: 1M,
               spotMultiplier: 1M,
               isReverse: false,
               FuturesPrecision: 2
               ));
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "Natural Gas",
                FuturesTicker: "NG",
                callContractName: "ON CALL",
                putContractName: "ON PUT",
                futuresName: "ON FUT",
                callSection: 63,
                putSection: 63,
                futSection: 63,
                strikeMultiplier: 0.001M,
                strikeStep: 50,
                settPriceMultiplier: 1M,
                spotMultiplier: 1M,
                isReverse: false,
                FuturesPrecision: 3
                ));
            // Calls share section 47 with futures and puts use 48; the strike, premium and forward
            // points multipliers are all 1.
            AvailableCurrencyInfoList.Add(new CurrencyInfo(
                forexName: "E-MINI S&P",
                FuturesTicker: "ES",
                callContractName: "EMINI S&P CALL",
                putContractName: "EMINI S&P PUT",
                futuresName: "EMINI S&P FUT",
                callSection: 47,
                putSection: 48,
                futSection: 47,
                strikeMultiplier: 1M,
                strikeStep: 5,
                settPriceMultiplier: 1M,
                spotMultiplier: 1M,
                isReverse: false,
                FuturesPrecision: 2
                ));
        }
    }
}
