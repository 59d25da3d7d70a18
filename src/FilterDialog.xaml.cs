/*
 * Modal WPF dialog that lets the user build a filter of one or two conditions on a single column,
 * stores it in a FilterItems collection keyed by the column's original expression, and asks the
 * controller to run the filter query. The constructor fills the operator combo boxes for the
 * column type. When the collection already holds a filter for this column, it decodes the stored
 * tokens and constants back into the controls through SetControlsToExpression. On Apply,
 * GetExpressionText and GetOperatorAndConstant turn each operator item's Tag and the typed value
 * into query text plus a token and constant, so they must stay the inverse of
 * SetControlsToExpression. A visible error image disables Apply until the matching text changes.
 */
namespace TeltaTro.MelsaNex.Dialogs
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TeltaTro.MelsaNex.Base;
    using TeltaTro.MelsaNex.Controllers;
    using TeltaTro.MelsaNex.DataAccess;
    using TeltaTro.MelsaNex.Interop;
    using Properties = teldalin.Properties;

	/// <summary>
    /// Interaction logic for FilterDialog.xaml
    /// </summary>
    public partial class FilterDialog : WpfModalDialog, System.ComponentModel.INotifyPropertyChanged
	{
        #region Private Members

        ///////////////////////////////////////////////////////////////////////////////
        // Format strings used to construct query expression.
        // note - position of wild card (%) characters (first or last) indicates whether
        // result should begin with, end with, or contain the expression.
        private const string ExpressionForBeginsWith = "\"{0}%\" ";
        /// <summary>
        /// Contains and DoesNotContain share one pattern; the negation comes from the " not like "
        /// operator in the selected item's Tag, not from the constant.
        /// </summary>
        private const string ExpressionForContains = "\"%{0}%\" ";
        private const string ExpressionForDoesNotContain = "\"%{0}%\" ";
        /// <summary>
        /// The placement of % is what SetControlsToExpression reads back: "%abc" is shown again as
        /// EndsWith with "abc", and "abc%" as BeginsWith with "abc".
        /// </summary>
        private const string ExpressionForEndsWith = "\"%{0}\" ";
        /// <summary>
        /// Used for every string operator that takes no wildcard, so a typed value is only quoted,
        /// e.g. abc becomes "abc" followed by a space.
        /// </summary>
        private const string ExpressionForStringNoWildcard = "\"{0}\" ";

        // used to convert selected operator to minibasic
        private const int TokEqu = 20;
        /// <summary>
        /// These token values are written into each FilterItem by GetOperatorAndConstant and
        /// compared against the stored tokens when an existing filter is reloaded, so they must
        /// match what the stored filters hold.
        /// </summary>
        private const int TokNotEqu = 21;
        private const int TokLessEqu = 22;
        private const int TokGreatEqu = 23;
        private const int TokLess = 24;
        private const int TokGreat = 25;
        /// <summary>
        /// TokNotLike is the negative of TokLike; SetControlsToExpression folds it back into
        /// TokLike and remembers the negation separately.
        /// </summary>
        private const int TokLike = 36;
        private const int TokNotLike = -36;
        /// <summary>
        /// Marks a condition with no operator; a second condition reloads only when its token
        /// differs from this and its constant is not null.
        /// </summary>
        private const int NoTokenSpecified = 0;

        #endregion // Private Members

        #region Properties

        /// <summary>
        /// Supplies query generation, help, date validation and display formatting; every command
        /// that changes the filter goes through it.
        /// </summary>
        readonly ISortFilterController _sortFilterController;
        readonly int _colIndex;
        /// <summary>
        /// Passed through unchanged into the FilterItem; _columnName, not this value, is the column
        /// text written into the built expression.
        /// </summary>
        readonly string _originalColumnName;
        readonly string _columnName;
        /// <summary>
        /// Lookup key for this column's entry in _filteredItems: HasFilter, GetFilter and
        /// RemoveFilter are all called with it.
        /// </summary>
        readonly string _originalExpression;
        /// <summary>
        /// Stored in the FilterItem only; nothing in this dialog reads it otherwise.
        /// </summary>
        readonly string _columnExpression;
        /// <summary>
        /// Chooses which operators are offered, how constants are quoted, how input is validated
        /// and how stored filters are decoded.
        /// </summary>
        readonly SortItem.ColumnType _colType;
        /// <summary>
        /// Only used to pick the date, time or date-time message and to tell the controller which
        /// format to validate against.
        /// </summary>
        readonly ColumnFormatting _colFormatting;
        /// <summary>
        /// May be null when no filter exists yet; the Apply command creates it on demand, and Clear
        /// Filter passes it on even when null.
        /// </summary>
        FilterItems _filteredItems;
        /// <summary>
        /// Drives whether Clear Filter is enabled; set after a successful Apply and cleared after a
        /// successful Clear Filter.
        /// </summary>
        bool _columnHasFilter;

        #endregion

        #region Commands

        /// <summary>
        /// The commands are static and shared by every FilterDialog instance, but each dialog adds
        /// its own CommandBindings in the constructor, so the handlers act on that dialog's own
        /// state.
        /// </summary>
        public static RoutedCommand OkCommand = new RoutedCommand();
        public static RoutedCommand CancelCommand = new RoutedCommand();
        public static RoutedCommand ClearCommand = new RoutedCommand();
        public static RoutedCommand ClearFilterCommand = new RoutedCommand();

        #endregion

        #region Constructors

        /// <summary>
        /// Every argument is stored before InitializeComponent so that anything the XAML triggers
        /// during initialization already sees the column type and controller.
        /// </summary>
        public FilterDialog(ISortFilterController sortFilterController, FilterItems filteredItems, int colIndex, string originalColumnName, string columnName, string originalExpression, string columnExpression, SortItem.ColumnType colType, ColumnFormatting colFormatting) : base(sortFilterController)
        {
            // These seven fields are readonly and fixed for the dialog's life; only _filteredItems
            // and _columnHasFilter change afterwards.
            _sortFilterController = sortFilterController;
            _filteredItems = filteredItems;
            _colIndex = colIndex;
            _originalColumnName = originalColumnName;
            _columnName = columnName;
            _originalExpression = originalExpression;
            _columnExpression = columnExpression;
            _colType = colType;
            _colFormatting = colFormatting;

            // is there already a filter expression for the selected column?
            _columnHasFilter = _filteredItems != null && _filteredItems.HasFilter(_originalExpression);

            // Named controls such as txtValue and cbOperators are only available after this call,
            // so all control setup below must follow it.
            InitializeComponent();

            // The window takes the system control colour.
            this.Background = SystemColors.ControlBrush;

            // set properties
            this.Title = string.Format(Properties.Resources.Filter_Dialog_Title, _sortFilterController.TableAlias);
            // All button captions come from resources, and the dialog title takes the controller's
            // table alias as its format argument.
            this.btnApply.Content = Properties.Resources.Filter_Dialog_Apply;
            this.btnClose.Content = Properties.Resources.Filter_Dialog_Close;
            this.btnHelp.Content = Properties.Resources.Sort_Button_Help;
            this.rbAnd.Content = Properties.Resources.Filter_Dialog_And;
            this.rbOr.Content = Properties.Resources.Filter_Dialog_Or;
            this.btnReset.Content = Properties.Resources.Filter_Dialog_Reset;
            // The label shows the column text as passed in, which is the same text written into
            // the built expression.
            this.lblColumnName.Text = columnName;
            this.btnClearFilter.Content = Properties.Resources.Filter_Dialog_ClearFilter;

            // add operators - combo box items are added each time a new dialog is shown in case user displays
            // multiple filter dialogs, each for a different column
            AddOperators(this.cbOperators, _colType);
            // The second combo starts with a placeholder item that has no Tag. Index 0 therefore
            // means the second condition is unused, which IsSecondConditionUsed,
            // SecondOperatorSelectionChanged and GetOperatorAndConstant all rely on.
            this.cbOperators2.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_SelectAnOperator });
            AddOperators(this.cbOperators2, _colType);

            // take the first one in the list
            cbOperators.SelectedIndex = 0;
            // The first combo starts on the column type's first operator (Equals, or True for
            // logical columns), while the second starts on the placeholder.
            cbOperators2.SelectedIndex = 0;

            // if a filter had already been applied to this column, display it in the
            // dialog controls
            if (_columnHasFilter && _filteredItems != null)
            {
                // Reloading an existing filter overrides the default selections just made;
                // operator items are found by their displayed text, not their index.
                var theFilter = _filteredItems.GetFilter(_originalExpression);
                SetControlsToExpression(cbOperators, txtValue, theFilter.FirstOperator, theFilter.FirstConstant, _colType);
                // An unused second condition is stored with NoTokenSpecified and a null constant,
                // so this test skips it and the placeholder stays selected.
                if (theFilter.SecondOperator != NoTokenSpecified && theFilter.SecondConstant != null)
                {
                    SetControlsToExpression(cbOperators2, txtValue2, theFilter.SecondOperator, theFilter.SecondConstant, _colType);
                }
                // Only a stored filter decides the radio buttons here; with no stored filter,
                // neither button is set by the constructor, and the Apply command then joins with
                // And because rbAnd is tested for true.
                if (theFilter.CombineWithOr)
                {
                    rbOr.IsChecked = true;
                }
                else
                {
                    rbAnd.IsChecked = true;
                }
            }

            // set column length based on column type
            if(colType == SortItem.ColumnType.StringColumn)
            {
                // String constants may be up to 254 characters; every other type gets 80.
                this.txtValue.MaxLength = this.txtValue2.MaxLength = 254;
            }
            else
            {
                this.txtValue.MaxLength = this.txtValue2.MaxLength = 80;
            }

            // for logical fields, there are only two options and no need to enter an actual value, so hide
            // the textbox (logical field filtering always uses two conditions)
            if(colType == SortItem.ColumnType.LogicalColumn)
            {
                // Logical filters need only the first combo: the constant comes from the chosen
                // True or False item, so the value boxes, second condition and And/Or choice are
                // all collapsed.
                this.rbAnd.Visibility = this.rbOr.Visibility = this.txtValue2.Visibility = this.cbOperators2.Visibility = this.txtValue.Visibility = Visibility.Collapsed;
                this.cbOperators.Focus();
            }
            else
            {
                // For other types the typed value is focused and selected, so a reloaded constant
                // is replaced by typing.
                this.txtValue.Focus();
                this.txtValue.SelectAll();
            }

            // dialog commands
            CommandBindings.Add(new CommandBinding(OkCommand, OkCommandExecuted, OkCommandCanExecute));
            this.btnApply.Command = OkCommand;
            CommandBindings.Add(new CommandBinding(CancelCommand, CancelCommandExecuted, CancelCommandCanExecute));
            this.btnClose.Command = CancelCommand;
            CommandBindings.Add(new CommandBinding(ClearCommand, ClearCommandExecuted, ClearCommandCanExecute));
            this.btnReset.Command = ClearCommand;
            CommandBindings.Add(new CommandBinding(ClearFilterCommand, ClearFilterCommandExecuted, ClearFilterCommandCanExecute));
            this.btnClearFilter.Command = ClearFilterCommand;
        }

        #endregion

        #region Static Methods
        /// <summary>
        /// Matches the displayed Content with Equals against resource text; if nothing matches, the
        /// current selection is left as it was.
        /// </summary>
        private static void SelectComboBoxItemByText(ComboBox comboBox, string txt)
        {
            int itemCount = comboBox.Items.Count;
            for(int i = 0;i < itemCount;i++)
            {
                // Items that are not ComboBoxItem are skipped, and the first matching item wins,
                // so a duplicate caption would always select the earlier one.
                ComboBoxItem item = comboBox.Items[i] as ComboBoxItem;
                if(item != null)
                {
                    if(item.Content.Equals(txt))
                    {
                        comboBox.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses the Apply conversion for one condition: it picks the operator item from the
        /// stored token and constant and puts the readable value into the text box. For string and
        /// date columns the constant arrives in its quoted stored form.
        /// </summary>
        private void SetControlsToExpression(ComboBox comboBox, TextBox textBox, int opToken, string opString, SortItem.ColumnType colType)
        {
            // handle this one first...
            bool isNegated = false;
            // TokNotLike is folded into TokLike so one LIKE case handles both, and isNegated only
            // turns Contains into DoesNotContain.
            if(opToken == TokNotLike)
            {
                // After this swap the string LIKE case handles both forms, and isNegated only
                // changes Contains into DoesNotContain.
                isNegated = true;
                opToken = TokLike;
            }

            // things are actually a lot simpler down this pathway (to start with!)
            // minsql takes care of unquoting string constants that I need to put back in textBox
            // for character/date/datetime only
            if (colType == SortItem.ColumnType.StringColumn || colType == SortItem.ColumnType.DateTimeColumn)
            {
                // The trailing space that the stored form keeps after the closing quote is
                // dropped first. Only constants quoted at both ends go through GetUnquotedString.
                // Anything else is shown as stored.
                opString = opString?.TrimEnd(' ');
                // Example: a stored string constant "%ab%" with a trailing space is trimmed first
                // and then passed to the controller for unquoting. The later LIKE branch expects
                // the % signs to survive that step.
                if (opString != null && opString.StartsWith("\"") && opString.EndsWith("\""))
                {
                    opString = _sortFilterController.GetUnquotedString(opString);
                }
            }

            switch (colType)
            {
                //////////////
                // logical
                //////////////
                case SortItem.ColumnType.LogicalColumn:
                    {
                        // Stored logical constants are "1 " or "0 " (see GetExpressionText), so
                        // any text without a 1 selects False, and a null constant selects True.
                        SelectComboBoxItemByText(comboBox, (opString != null && !opString.Contains("1")) ? Properties.Resources.Filter_Operator_False : Properties.Resources.Filter_Operator_True);
                    }
                    break;


                //////////////
                // Date/Time
                //////////////
                case SortItem.ColumnType.DateTimeColumn:
                    {
                        // Date tokens not listed here, such as LIKE, leave the operator already
                        // selected in the combo.
                        switch (opToken)
                        {
                            case TokNotEqu:   // <>
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_DoesNotEqual);
                                }
                                break;
                            case TokGreat:   // >
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_After);
                                }
                                break;
                            case TokGreatEqu:   // >=
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_AfterOrEqualTo);
                                }
                                break;
                            case TokLess:   // <
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_Before);
                                }
                                break;
                            case TokLessEqu:   // <=
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_BeforeOrEqualTo);
                                }
                                break;
                            case TokEqu:   // =
                                {
                                    // Empty-date filters are stored as = with an empty constant,
                                    // so a blank constant with TokEqu reselects Is Empty rather
                                    // than Equals.
                                    if (opString == null || opString.Trim().Length == 0)
                                    {
                                        SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_IsEmpty);
                                    }
                                    else
                                    {
                                        SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_Equals);
                                    }
                                }
                                break;
                        }

                        // The controller turns the stored constant into the text shown for editing
                        // for this column; the value is not shown raw.
                        string displayString = _sortFilterController.FormatEditString(opString, _colIndex, true);
                        textBox.Text = displayString;
                    }
                    break;


                /////////////
                // Numeric
                /////////////
                case SortItem.ColumnType.NumericColumn:
                    {
                        switch (opToken)
                        {
                            case TokNotEqu:   // <>
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_DoesNotEqual);
                                }
                                break;
                            case TokGreat:   // >
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_GreaterThan);
                                }
                                break;
                            case TokGreatEqu:   // >=
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_GreaterThanOrEqual);
                                }
                                break;
                            case TokLess:   // <
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_LessThan);
                                }
                                break;
                            case TokLessEqu:   // <=
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_LessThanOrEqual);
                                }
                                break;
                            // Any other numeric token, including TokEqu, is shown as Equals.
                            default:
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_Equals);
                                }
                                break;
                        }

                        // Numeric constants pass through the same controller formatting as dates
                        // before they are displayed.
                        string displayString = _sortFilterController.FormatEditString(opString, _colIndex, true);
                        textBox.Text = displayString;
                    }
                    break;


                ////////////////
                // character
                ////////////////
                case SortItem.ColumnType.StringColumn:
                    {
                        switch (opToken)
                        {
                            case TokNotEqu:  // <>
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_DoesNotEqual);
                                }
                                break;
                            case TokGreat:  // >
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_After);
                                }
                                break;
                            case TokGreatEqu:  // >=
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_AfterOrEqualTo);
                                }
                                break;
                            case TokLess:  // <
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_Before);
                                }
                                break;
                            case TokLessEqu:  // <=
                                {
                                    SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_BeforeOrEqualTo);
                                }
                                break;
                            case TokLike: // LIKE
                                {
                                    // A LIKE token with no constant is shown as Equals with an
                                    // empty box.
                                    if (string.IsNullOrEmpty(opString))
                                    {
                                        SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_Equals);
                                    }
                                    else
                                    {
                                        // The % at either end decides the operator and is
                                        // stripped, e.g. "%ab" selects EndsWith with "ab" and
                                        // "ab%" selects BeginsWith with "ab".
                                        bool containsStart = opString != null && opString.StartsWith("%");
                                        bool containsEnd = opString != null && opString.EndsWith("%");
                                        if (containsStart && containsEnd)
                                        {
                                            SelectComboBoxItemByText(comboBox, isNegated ? Properties.Resources.Filter_Operator_DoesNotContain : Properties.Resources.Filter_Operator_Contains);
                                            opString = opString.Substring(1, opString.Length - 2);
                                        }
                                        else if (containsStart)
                                        {
                                            SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_EndsWith);
                                            opString = opString.Substring(1, opString.Length - 1);
                                        }
                                        else if (containsEnd)
                                        {
                                            SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_BeginsWith);
                                            opString = opString.Substring(0, opString.Length - 1);
                                        }
                                        else
                                        {
                                            // A LIKE constant with no leading or trailing % is
                                            // shown as Contains with its text unchanged.
                                            SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_Contains);
                                        }
                                    }
                                }
                                break;
                            // TokEqu and any token not listed above land here, so a blank constant
                            // becomes Is Empty and anything else Equals.
                            default: // = (and is empty)
                                {
                                    if (opString == null || opString.Trim().Length == 0)
                                    {
                                        SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_IsEmpty);
                                    }
                                    else
                                    {
                                        SelectComboBoxItemByText(comboBox, Properties.Resources.Filter_Operator_Equals);
                                    }
                                }
                                break;
                        }
                        // The text box gets the constant after any % signs were stripped above.
                        textBox.Text = opString;
                    }
                    break;
            }
        }

        /// <summary>
        /// Each item's Content is the displayed resource text and its Tag the operator text written
        /// into the query; items that share a Tag are told apart later by Content.
        /// </summary>
        private static void AddOperators(ComboBox comboBox, SortItem.ColumnType colType)
        {
            switch (colType)
            {
                ////////////
                // logical
                ////////////
                case SortItem.ColumnType.LogicalColumn:
                    {
                        // Both logical items use " = "; the 1 or 0 constant is taken from which
                        // caption is selected.
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_True, Tag = " = " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_False, Tag = " = " });
                    }
                    break;

                ////////////
                // Date
                ////////////
                case SortItem.ColumnType.DateTimeColumn:
                    {
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_Equals, Tag = " = " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_DoesNotEqual, Tag = " <> " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_After, Tag = " > " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_AfterOrEqualTo, Tag = " >= " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_Before, Tag = " < " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_BeforeOrEqualTo, Tag = " <= " });
                        // Is Empty shares " = " with Equals; the empty constant it produces comes
                        // from the hidden text box in GetExpressionText.
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_IsEmpty, Tag = " = " });
                    }
                    break;

                ///////////
                // number
                ///////////
                case SortItem.ColumnType.NumericColumn:
                    {
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_Equals, Tag = " = " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_DoesNotEqual, Tag = " <> " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_GreaterThan, Tag = " > " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_GreaterThanOrEqual, Tag = " >= " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_LessThan, Tag = " < " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_LessThanOrEqual, Tag = " <= " });
                    }
                    break;

                //////////////
                // character
                //////////////
                case SortItem.ColumnType.StringColumn:
                    {
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_Equals, Tag = " = " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_DoesNotEqual, Tag = " <> " });
                        // Contains, Begins With and Ends With all map to " like ";
                        // GetFormatStringForSelectedOperator picks where the % signs go.
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_Contains, Tag = " like " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_DoesNotContain, Tag = " not like " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_BeginsWith, Tag = " like " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_EndsWith, Tag = " like " });
                        // Is Empty yields = followed by an empty quoted string, because
                        // GetFormatStringForSelectedOperator returns null for it.
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_IsEmpty, Tag = " = " });

                        // these don't make a lot of sense for money or character formatting, particularly when you consider
                        // that this may check a percentage or custom formatted numerical value, but let's trust the user!
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_After, Tag = " > " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_AfterOrEqualTo, Tag = " >= " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_Before, Tag = " < " });
                        comboBox.Items.Add(new ComboBoxItem { Content = Properties.Resources.Filter_Operator_BeforeOrEqualTo, Tag = " <= " });
                    }
                    break;
            }
        }


        #endregion // Static methods

        #region Instance Methods

        #region Commands

        /// <summary>
        /// Enables help at all times and hands the request to the controller.
        /// </summary>
        private void HelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            _sortFilterController.ShowFilterHelp();
            e.Handled = true;
        }

        #region Ok/Apply Command

        /// <summary>
        /// Apply needs a typed value in either box, or a logical column, or a hidden first box (Is
        /// Empty). It is also blocked while either error image is visible, so a failed validation
        /// keeps it disabled until the text changes.
        /// </summary>
        private void OkCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (!string.IsNullOrEmpty(this.txtValue.Text) || !string.IsNullOrEmpty(this.txtValue2.Text) || _colType == SortItem.ColumnType.LogicalColumn || this.txtValue.Visibility != Visibility.Visible) && (this.errorFlag.Visibility != Visibility.Visible) && !(this.errorFlag2.Visibility == Visibility.Visible);
            e.Handled = true;
        }

        private void OkCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Validation shows its own error image and focuses the bad box, so the command just
            // returns here.
            if (!IsDialogValid())
            {
                return;
            }

            // The first condition includes its operator, e.g. Contains with ab gives " like " plus
            // "%ab%" and a space.
            string firstCondition = GetExpressionText(cbOperators, txtValue, true);
            string expressionString;
            if (IsSecondConditionUsed())
            {
                firstCondition += (rbAnd.IsChecked == true ? " And " : " Or ");
                // The column text is repeated before the second condition, e.g. (Name like "%ab%"
                // And Name <> "x" ).
                firstCondition += _columnName + GetExpressionText(cbOperators2, txtValue2, true);
            }

            // The whole expression is wrapped in parentheses, presumably so it can be joined with
            // other columns' filters.
            expressionString = "(" + _columnName + firstCondition + ")";

            if (_filteredItems == null)
            {
                _filteredItems = new FilterItems();
            }

            // user might be editing existing filter, so delete it first
            _filteredItems.RemoveFilter(_originalExpression);

            int firstToken;
            string firstConst;
            // The token and unquoted-operator constant are stored beside the expression so a later
            // dialog can rebuild the controls without parsing the expression text.
            GetOperatorAndConstant(cbOperators, txtValue, out firstToken, out firstConst);
            int secondToken;
            string secondConst;
            // This runs even when the second condition is unused; with the placeholder selected it
            // yields NoTokenSpecified and a null constant.
            GetOperatorAndConstant(cbOperators2, txtValue2, out secondToken, out secondConst);

            bool combineWithOr = rbOr.IsChecked == true;
            _filteredItems.AddFilter(new FilterItem(_originalExpression, _columnExpression, _originalColumnName, _columnName, expressionString, expressionString,
                firstToken, firstConst, secondToken, secondConst, combineWithOr));

            // The dialog stays open after Apply whether or not the command succeeds; only success
            // marks the column as filtered.
            if(!_sortFilterController.GenerateAndRunCommand(null, _filteredItems, QueryType.Filter, true))
            {
                e.Handled = true;
                return;
            }

            _columnHasFilter = true;
            e.Handled = true;
        }

        /// <summary>
        /// Produces the token and the constant stored in a FilterItem; the constant is the same
        /// text GetExpressionText builds without the operator, so for strings it keeps its quotes
        /// and trailing space.
        /// </summary>
        private void GetOperatorAndConstant(ComboBox comboBox, TextBox textBox, out int opToken, out string strConst)
        {
            opToken = NoTokenSpecified;
            strConst = null;

            // get compare operator numeric parameter (TokEqu, TokLike etc)
            if (comboBox == null || textBox == null || comboBox.SelectedItem == null)
            {
                // No combo selection leaves both outputs at their defaults.
                return;
            }

            // all colTypes have a textbox for the constant expression, and all but logical have a combobox for the operator.

            // text will surround string constants with quotes
            strConst = GetExpressionText(comboBox, textBox, false);

            // add the operator (denoted as token) for all but logical
            ComboBoxItem comboItem = comboBox.SelectedItem as ComboBoxItem;
            if (comboItem != null)
            {
                string operatorToken = comboItem.Tag as string;
                // The second combo's placeholder has no Tag, so it ends here with
                // NoTokenSpecified. Its constant is already null, because GetExpressionText also
                // returns null without a string Tag.
                if (operatorToken == null || operatorToken == string.Empty)
                {
                    return;
                }
                operatorToken = operatorToken.ToLower();
                // Check order matters: "<=" and ">=" come before "<", ">" and "=", "<>" before "<"
                // and ">", and "not like" before "like". For example, " not like " must become
                // TokNotLike, not TokLike.
                if (operatorToken.Contains("<="))
                {
                    opToken = TokLessEqu;
                }
                else if (operatorToken.Contains(">="))
                {
                    opToken = TokGreatEqu;
                }
                else if (operatorToken.Contains("<>"))
                {
                    opToken = TokNotEqu;
                }
                else if (operatorToken.Contains("<"))
                {
                    opToken = TokLess;
                }
                else if (operatorToken.Contains(">"))
                {
                    opToken = TokGreat;
                }
                else if (operatorToken.Contains("not like"))
                {
                    opToken = TokNotLike;
                }
                else if (operatorToken.Contains("like"))
                {
                    opToken = TokLike;
                }
                else if (operatorToken.Contains("="))
                {
                    opToken = TokEqu;
                }
                else
                {
                    opToken = NoTokenSpecified;
                }
            }
        }

        /// <summary>
        /// Builds query text for one condition from the selected item and typed value; with
        /// bIncludeOperator the Tag operator comes first. Returns null when the selected item has
        /// no string Tag, as with the placeholder.
        /// </summary>
        private string GetExpressionText(ComboBox comboBox, TextBox textBox, bool bIncludeOperator)
        {
            ComboBoxItem comboItem = comboBox.SelectedItem as ComboBoxItem;
            if (comboItem == null || comboItem.Tag == null || !(comboItem.Tag is string))
            {
                return null;
            }
               
            string theText = (bIncludeOperator ? comboItem.Tag as string : string.Empty);

            switch (_colType)
            {
                case SortItem.ColumnType.LogicalColumn:
                    // The logical constant comes from the caption, not the text box: True gives "1
                    // " and anything else "0 ".
                    theText += (comboItem.Content.Equals(Properties.Resources.Filter_Operator_True) ? "1 " : "0 ");
                    break;

                case SortItem.ColumnType.StringColumn:
                    string formatString = GetFormatStringForSelectedOperator(comboBox);
                    if (textBox.Visibility == Visibility.Visible && formatString != null)
                    {
                        // any double quotes in here need to be replaced with two double quotes minibasic understands
                        theText += string.Format(formatString, textBox.Text.Replace("\"", "\"\""));
                    }
                    else
                    {
                        // A hidden text box (Is Empty) or a null format string gives an empty
                        // quoted string.
                        theText += "\"\" ";
                    }
                    break;

                case SortItem.ColumnType.DateTimeColumn:
                    if (textBox.Visibility == Visibility.Visible)
                    {
                        // Date text is trimmed and quoted as typed; IsTextBoxValid has already
                        // checked it with the controller.
                        theText += "\"" + textBox.Text.Trim() + "\" ";
                    }
                    else
                    {
                        theText += "\"\" ";
                    }
                    break;

                case SortItem.ColumnType.NumericColumn:
                    double value = 0;
                    try
                    {
                        value = Convert.ToDouble(textBox.Text);
                    }
                    catch (Exception) { } // Swallow any conversion exceptions and use the double value of 0.
                    // Numeric constants get no trailing space, unlike the string, date and logical
                    // forms.
                    theText += DoubleToMbString(value);
                    break;
            }
            return theText;
        }

        private static string DoubleToMbString(double value)
        {
            // The invariant culture always writes "." as the decimal separator with no grouping,
            // e.g. 1234.5 gives "1234.5" even where the user typed 1234,5.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Clear/Reset Command

        private void ClearCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reset is enabled when any value is typed, either combo is off its first item, or Or
            // is not checked. Right after ClearControls none of these hold, so it disables itself.
            e.CanExecute = !string.IsNullOrEmpty(txtValue.Text) || !string.IsNullOrEmpty(txtValue2.Text) || ((cbOperators.SelectedIndex != 0 || cbOperators2.SelectedIndex != 0) || rbOr.IsChecked == false);
            e.Handled = true;
        }

        private void ClearCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ClearControls();
            e.Handled = true;
        }

        /// <summary>
        /// The text boxes are cleared first. Resetting the combos to index 0 selects the first
        /// operator and the second combo's placeholder, and Or is the reset join choice.
        /// </summary>
        private void ClearControls()
        {
           // clear all fields and reset back to initial state
            txtValue2.Text = "";
            txtValue.Text = "";
            cbOperators.SelectedIndex = 0;
            cbOperators2.SelectedIndex = 0;
            txtValue.Focus();
            rbOr.IsChecked = true;
        }

        #endregion

        #region ClearFilter Command

        /// <summary>
        /// Enabled only while the column has a filter, whether it was loaded at construction or
        /// added by a successful Apply.
        /// </summary>
        private void ClearFilterCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _columnHasFilter;
            e.Handled = true;
        }

        private void ClearFilterCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The controls are reset even if the following command fails.
            ClearControls();

            // figure out the type of command (filter or unfilter all) based on whether or not there are any more fields filtered
            QueryType queryType = QueryType.Filter;
            if (_filteredItems != null)
            {
                _filteredItems.RemoveFilter(_originalExpression);
            }

            // When no column filter remains, the controller is asked to remove filtering entirely
            // instead of running an empty filter.
            if (_filteredItems == null || _filteredItems.Count == 0)
            {
                queryType = QueryType.UnFilterAll;
            }

            if(!_sortFilterController.GenerateAndRunCommand(null, _filteredItems, queryType, true))
            {
                e.Handled = true;
                return;
            }

            // Only a successful command clears the flag, which also disables Clear Filter again.
            _columnHasFilter = false;
            e.Handled = true;
        }

        #endregion

        #region Cancel Command

        private static void CancelCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Cancel closes the dialog with a false result; filters already applied with Apply are not
        /// undone.
        /// </summary>
        private void CancelCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = false;
            Close();
            e.Handled = true;
        }

        #endregion

        #endregion // Commands

        #region Validation

        /// <summary>
        /// Both conditions are checked, so each box can show its own error image in one pass; the
        /// second is skipped when its placeholder is selected.
        /// </summary>
        private bool IsDialogValid()
        {
            bool firstValid = IsTextBoxValid(txtValue, cbOperators, errorFlag);
            bool secondValid = true; // don't need to check for invalid entries if not used!

            if (IsSecondConditionUsed())
            {
                secondValid = IsTextBoxValid(txtValue2, cbOperators2, errorFlag2);
            }

            return (firstValid && secondValid);
        }

        /// <summary>
        /// Returns true for a hidden or disabled box without checking it. On failure it shows the
        /// error image, whose visibility also disables Apply through OkCommandCanExecute.
        /// </summary>
        private bool IsTextBoxValid(TextBox textBox, ComboBox comboBox, Image errorIndicator)
        {
            // first textbox always visible, second is only visible if substantive operator chosen (otherwise mbx will barf if used)
            // disabled textBox's should not be errored either, since not being used and can be ignored, but it's hard to test for visibility unless intially visible, so
            // testing Enabled is the next best thing...
            if (textBox.IsVisible && textBox.IsEnabled)
            {
                // Any earlier error on this box is cleared before checking again.
                errorIndicator.Visibility = Visibility.Collapsed;
                if (_colType == SortItem.ColumnType.NumericColumn)
                {
                    // no need to do further validation since only a number will do...
                    if (!IsNumberOnly(textBox.Text))
                    {
                        ShowErrorOnTextBox(textBox, errorIndicator, Properties.Resources.Filter_Message_InvalidNumber);
                        return false;
                    }
                }
                else if (_colType == SortItem.ColumnType.StringColumn)
                {
                    // for string columns, there must be an expression if using a substantive operator
                    // there is no such restriction on number column types - no doubt a matter of taste,
                    // but mibasic gives no warning if expression is blank, so I'll use this measure of safety first!
                    if(string.IsNullOrEmpty(textBox.Text))
                    {
                        ShowErrorOnTextBox(textBox, errorIndicator, Properties.Resources.Filter_Message_InvalidText);
                        return false;
                    }

                    // and must not contain invalid characters...
                    // this is only true when wildcards not used, but don't want to make invalid mbx if user enters wildcard alo
                    // note - do not use special sql character '_' (as opposed to ascii 95)...
                    // note - mibasic is very relaxed about single quote - just leave it to minsql to deal with them correctly (just stinks when you're trying to write it down!)
                    if (textBox.Text.Contains("%") || textBox.Text.Contains("_"))
                    {
                        // % and _ are rejected only for the wildcard operators (Contains, Does Not
                        // Contain, Begins With, Ends With); Equals and the comparison operators
                        // use the no-wildcard format and accept them.
                        string formatString = GetFormatStringForSelectedOperator(comboBox);
                        if (formatString != null && formatString.Contains("%"))
                        {
                            ShowErrorOnTextBox(textBox, errorIndicator, Properties.Resources.Filter_Message_InvalidWildcard);
                            return false;
                        }
                    }
                }
                else if(_colType == SortItem.ColumnType.DateTimeColumn)
                {
                    // for date columns, there must be an expression if using a substantive operator
                    // there is no such restriction on number column types - no doubt a matter of taste,
                    // but mibasic gives no warning if expression is blank, so I'll use this measure of safety first!
                    if (string.IsNullOrEmpty(textBox.Text))
                    {
                        ShowErrorOnTextBox(textBox, errorIndicator, Properties.Resources.Filter_Message_InvalidText);
                        return false;
                    }

                    // and must be valid dates...
                    if(!IsDateTime(textBox.Text.Trim()))
                    {
                        // The message matches the column's formatting: time, date, or date-time
                        // for anything else.
                        if(_colFormatting == ColumnFormatting.Time)
                        {
                            ShowErrorOnTextBox(textBox, errorIndicator, Properties.Resources.Filter_Message_InvalidTime);
                        }
                        else if(_colFormatting == ColumnFormatting.Date)
                        {
                            ShowErrorOnTextBox(textBox, errorIndicator, Properties.Resources.Filter_Message_InvalidDate);
                        }
                        else
                        {
                            ShowErrorOnTextBox(textBox, errorIndicator, Properties.Resources.Filter_Message_InvalidDateTime);
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        private void ShowErrorOnTextBox(TextBox textBox, Image errorIndicator, string errorMessage)
        {
            // The message goes into the image's tooltip; focus and selection move to the bad box
            // so the user can retype at once.
            errorIndicator.Visibility = Visibility.Visible;
            errorIndicator.ToolTip = errorMessage;
            textBox.Focus();
            textBox.SelectAll();
        }

        private bool IsSecondConditionUsed()
        {
            // Logical columns never use a second condition; otherwise any item past the
            // placeholder at index 0 counts as used.
            return _colType != SortItem.ColumnType.LogicalColumn && cbOperators2.SelectedIndex > 0;
        }

        /// <summary>
        /// Same current-culture parse as the Numeric case of GetExpressionText, so text accepted
        /// here also converts there.
        /// </summary>
        private static bool IsNumberOnly(string sExpr)
        {
            try
            {
                Convert.ToDouble(sExpr);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private bool IsDateTime(string sExpr)
        {
            // Date checking is left to the controller, which knows the column's formatting.
            return _sortFilterController.IsValidDateTime(sExpr, _colFormatting);
        }

        #endregion

        #region Interface Implementatios (i.e. INotifyPropertyChanged)

        #region INotifyPropertyChanged Implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #endregion

        #region Event Handlers

        private void FirstOperatorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null checks let the handler return harmlessly if it runs before the named
            // controls exist.
            if (null != txtValue && null != cbOperators)
            {
                SetTextBoxVisibility(cbOperators, txtValue, errorFlag);
            }
        }

        private void SecondOperatorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(txtValue2 != null && cbOperators2 != null)
            {
                // The second value box is enabled only when a real operator is picked; a disabled
                // box is skipped by IsTextBoxValid, so its error image is hidden too.
                txtValue2.IsEnabled = (cbOperators2.SelectedIndex > 0);
                if(txtValue2.IsEnabled == false)
                {
                    errorFlag2.Visibility = Visibility.Collapsed;
                }
            }
            SetTextBoxVisibility(cbOperators2, txtValue2,errorFlag2);
        }

        /// <summary>
        /// Logical columns and Is Empty hide the value box, since neither needs a typed constant.
        /// Hidden rather than Collapsed keeps the layout from shifting.
        /// </summary>
        private void SetTextBoxVisibility(ComboBox comboBox, TextBox textBox, Image errorIndicator)
        {
            if (comboBox == null || textBox == null )
            { return; }
            //initialise
            ComboBoxItem comboItem = comboBox.SelectedItem as ComboBoxItem;
            // The second combo's placeholder has no Tag, so choosing it leaves the box's
            // visibility unchanged; the caller's IsEnabled handling covers that case.
            if (comboItem == null || comboItem.Tag == null || !(comboItem.Tag is string))
            {
                return;
            }

            bool isEmpty = comboItem.Content.Equals(Properties.Resources.Filter_Operator_IsEmpty);
            textBox.Visibility = (_colType == SortItem.ColumnType.LogicalColumn || isEmpty) ? Visibility.Hidden : Visibility.Visible;
            // IsVisible is false for a hidden box, so a stale error image is removed and can no
            // longer block Apply.
            if (textBox.IsVisible == false)
            {
                errorIndicator.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Chooses the pattern for string constants from the selected caption, since Contains,
        /// Begins With and Ends With share the " like " Tag.
        /// </summary>
        private string GetFormatStringForSelectedOperator(ComboBox comboBox)
        {
            if (comboBox != null)
            {
                // get combo selection
                ComboBoxItem selectedOperator = comboBox.SelectedItem as ComboBoxItem;
                if (selectedOperator != null)
                {
                    if (selectedOperator.Content.Equals(Properties.Resources.Filter_Operator_BeginsWith))
                    {
                        return ExpressionForBeginsWith;
                    }

                    if (selectedOperator.Content.Equals(Properties.Resources.Filter_Operator_Contains))
                    {
                        return ExpressionForContains;
                    }

                    if (selectedOperator.Content.Equals(Properties.Resources.Filter_Operator_DoesNotContain))
                    {
                        return ExpressionForDoesNotContain;
                    }

                    if (selectedOperator.Content.Equals(Properties.Resources.Filter_Operator_EndsWith))
                    {
                        return ExpressionForEndsWith;
                    }

                    if (selectedOperator.Content.Equals(Properties.Resources.Filter_Operator_IsEmpty))
                    {
                        // note that " = " suffices with blank text to access values that are empty!
                        return null;
                    }
                    // Equals, Does Not Equal and every comparison operator fall through to the
                    // quoted form without wildcards.
                    return ExpressionForStringNoWildcard;
                }
            }
            return null;
        }

        private void PrimaryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing clears the first error image, which makes Apply available again if nothing
            // else blocks it.
            errorFlag.Visibility = Visibility.Collapsed;
        }

        private void SecondaryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Same for the second condition's error image.
            errorFlag2.Visibility = Visibility.Collapsed;
        }
        #endregion // Event Handlers

        #endregion // Instance Methods
    }

}
