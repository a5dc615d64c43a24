/*
 * Shows one parameter for editing with its label and information text in the configured language,
 * prefilled with the current value or, when that is empty, the initial one. The constructor reads
 * the datatype's format and like rules into fields that IsValid applies when OK is pressed. A
 * failing value keeps the dialog open with an error, and a passing one closes it with OK so that
 * StrValue can be read.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Resources.Texts;

namespace BeldeLix.Console.Solution.Forms
{
    /// <summary>
    /// Asks for the value of a parameter: shows its label and its information in the language of the config,
    /// and accepts a value only when it fits the datatype (format and allowed characters).
    /// </summary>
    public class EditValueForm : Form
    {
        private readonly IText _txtHelper;
        /// <summary>
        /// -1 means no length limit; the field keeps this value when the format doesn't match the
        /// expected pattern.
        /// </summary>
        private readonly int _nMaxLength = -1;
        private readonly bool _bDigitsOnly;
        private readonly string _strLike;

        private Label lbLabel;
        private Label lbInfo;
        private TextBox tbValue;
        private Button btOk;
        private Button btCancel;

        /// <summary>
        /// Dialog for the parameter pxmlParam (&lt;param&gt;&lt;label&gt;&lt;lang&gt;…&lt;/lang&gt;&lt;/label&gt;&lt;info&gt;…&lt;/info&gt;&lt;value_current/&gt;&lt;value_init/&gt;&lt;/param&gt;)
        /// of datatype pxmlDatatype (&lt;datatype&gt;&lt;type/&gt;&lt;format&gt;K[*]:&lt;length&gt;&lt;X|#&gt;&lt;/format&gt;&lt;like&gt;[…]&lt;/like&gt;&lt;/datatype&gt;), named pstrId.
        /// </summary>
        public EditValueForm(XmlNode pxmlParam, XmlNode pxmlDatatype, string pstrId, Config pConfig)
        {
            _txtHelper = ResourceHelper.GetText(pConfig);
            InitializeComponent();
            Name = pstrId;

            // Lowercased before GetLangText uses it as the name of a child element; it is null
            // when the setting is missing.
            string strLang = pConfig.GetValue(pConfig.GetModuleParameter(ConfigCST.CST_MODULE_RESOURCES_LANG_KEY))?.ToLower();
            Text = GetLangText(pxmlParam, "label", strLang);
            lbLabel.Text = Text;
            lbInfo.Text = GetLangText(pxmlParam, "info", strLang);
            tbValue.Text = pxmlParam.SelectSingleNode("value_current")?.InnerText;
            // An empty or missing current value falls back to the initial value.
            if (string.IsNullOrEmpty(tbValue.Text))
            {
                tbValue.Text = pxmlParam.SelectSingleNode("value_init")?.InnerText;
            }

            // Example: K*:8# masks the input, limits it to 8 characters and allows digits only,
            // while K:10X limits it to 10 characters of any kind. Any other text, or no format at
            // all, leaves no length or digit rule.
            Match format = Regex.Match(pxmlDatatype?.SelectSingleNode("format")?.InnerText ?? string.Empty, @"^K(\*?):(\d+)(.)$");
            if (format.Success)
            {
                if (format.Groups[1].Value == "*")
                {
                    tbValue.PasswordChar = '*';
                }
                _nMaxLength = int.Parse(format.Groups[2].Value);
                _bDigitsOnly = format.Groups[3].Value == "#";
            }
            _strLike = pxmlDatatype?.SelectSingleNode("like")?.InnerText;
            btOk.Text = _txtHelper.GetText("btnOk");
            btCancel.Text = _txtHelper.GetText("btnCancel");
        }

        private void InitializeComponent()
        {
            this.lbLabel = new System.Windows.Forms.Label();
            this.lbInfo = new System.Windows.Forms.Label();
            this.tbValue = new System.Windows.Forms.TextBox();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lbLabel
            //
            this.lbLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.lbLabel.Location = new System.Drawing.Point(12, 12);
            this.lbLabel.Name = "lbLabel";
            this.lbLabel.Size = new System.Drawing.Size(370, 21);
            this.lbLabel.TabIndex = 0;
            //
            // lbInfo
            //
            this.lbInfo.Location = new System.Drawing.Point(12, 36);
            this.lbInfo.Name = "lbInfo";
            this.lbInfo.Size = new System.Drawing.Size(370, 42);
            this.lbInfo.TabIndex = 1;
            //
            // tbValue
            //
            this.tbValue.Location = new System.Drawing.Point(12, 82);
            this.tbValue.Name = "tbValue";
            this.tbValue.Size = new System.Drawing.Size(370, 20);
            this.tbValue.TabIndex = 2;
            //
            // btOk
            //
            this.btOk.Location = new System.Drawing.Point(216, 114);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(80, 24);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "OK";
            this.btOk.Click += new System.EventHandler(this.BtOk_Click);
            //
            // btCancel
            //
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(302, 114);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(80, 24);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "Cancel";
            //
            // EditValueForm
            //
            this.AcceptButton = this.btOk;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(394, 150);
            this.Controls.Add(this.lbLabel);
            this.Controls.Add(this.lbInfo);
            this.Controls.Add(this.tbValue);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The value entered.
        /// </summary>
        public string StrValue
        {
            get { return tbValue.Text; }
        }

        // Text of the child pstrNode of the parameter in the language pstrLang, else the whole text of that child.
        private static string GetLangText(XmlNode pxmlParam, string pstrNode, string pstrLang)
        {
            XmlNode node = pxmlParam.SelectSingleNode(pstrNode);
            // Without a language, or without a child of that name, the whole node is used, and its
            // InnerText joins the text of all its children; a missing node gives an empty string.
            XmlNode nodeLang = string.IsNullOrEmpty(pstrLang) ? null : node?.SelectSingleNode(pstrLang);
            return (nodeLang ?? node)?.InnerText ?? string.Empty;
        }

        // True when the value fits the format (length, digits) and every character is allowed by like ("[a-z,A-Z, ,_]").
        private bool IsValid(string pstrValue)
        {
            // The rules run in order: length, then digits, then allowed characters.
            if (_nMaxLength >= 0 && pstrValue.Length > _nMaxLength)
            {
                return false;
            }
            if (_bDigitsOnly && !Regex.IsMatch(pstrValue, @"^[0-9]*$"))
            {
                return false;
            }
            // No like rule means any character is accepted.
            if (string.IsNullOrEmpty(_strLike))
            {
                return true;
            }
            string strLike = _strLike.Trim();
            // The first and last characters are dropped as brackets and the rest is split on
            // commas. Example: [a-z,A-Z, ,_] gives a-z, A-Z, a space and _, so ab_C passes and a-b
            // fails on the hyphen.
            string[] allowed = strLike.Substring(1, strLike.Length - 2).Split(',');
            // An empty value passes because there is no character to reject.
            foreach (char c in pstrValue)
            {
                bool bAllowed = false;
                foreach (string strAllowed in allowed)
                {
                    // A three-character piece with a hyphen in the middle is an inclusive range,
                    // and any other piece allows each of its characters. A comma can never be
                    // allowed because it is the separator.
                    if (strAllowed.Length == 3 && strAllowed[1] == '-')
                    {
                        bAllowed = c >= strAllowed[0] && c <= strAllowed[2];
                    }
                    else
                    {
                        bAllowed = strAllowed.IndexOf(c) >= 0;
                    }
                    if (bAllowed)
                    {
                        break;
                    }
                }
                if (!bAllowed)
                {
                    return false;
                }
            }
            return true;
        }

        private void BtOk_Click(object sender, EventArgs e)
        {
            if (!IsValid(tbValue.Text))
            {
                // The like pattern is appended so the user sees which characters are allowed.
                MessageBox.Show(_txtHelper.GetText("errValueFormat") + Environment.NewLine + _strLike, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                tbValue.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
