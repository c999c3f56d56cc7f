/*
 * Provides the settings panel for a Python action: the user picks a script from the Plugins folder
 * and the variables to send to it. Each change rebuilds the Config from the controls and writes it
 * as JSON into the action's PluginTag, which the Python class reads when checking and running the
 * action. The constructor restores a saved selection from that tag and mutes the combo box's
 * change event while doing so.
 */
using LitJson;
using LpSdk.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PythonPlugin
{
    public class PythonUI : UserControl
    {
        private LpAction.PluginAction _plugin;

        private Label label1;
        private ComboBox cbPluginName;
        private Label label2;
        private ListBox lbVarList;
        private Lv.UI.Select select1;
        private Button btnRemove;
        private Label label3;
        private Label lbPythonPathTips;

        /// <summary>
        /// Kept in step with the controls by SaveConfig and serialised whole into the tag.
        /// </summary>
        private Config config = new Config();
        private IContainer components = null;

        public PythonUI(LpAction.PluginAction plugin)
        {
            InitializeComponent();

            // Runs before _plugin is set, so selecting the first script here fires SaveConfig
            // while _plugin is null, and nothing is written to the tag yet.
            LoadPythonFilesList();
            _plugin = plugin;

            if (plugin.PluginTag != "")
            {
                // Unhooked so that restoring the saved script does not call SaveConfig before the
                // variable list is refilled, which would overwrite the tag with an empty list.
                cbPluginName.SelectedIndexChanged -= cbPluginName_SelectedIndexChanged;
                config = JsonMapper.ToObject<Config>(plugin.PluginTag);

                cbPluginName.SelectedItem = config.FileName;
                lbVarList.Items.Clear();
                foreach (var item in config.VarList)
                {
                    lbVarList.Items.Add(item);
                }
                cbPluginName.SelectedIndexChanged += cbPluginName_SelectedIndexChanged;
            }
        }

        /// <summary>
        /// Writes the whole state each time. An unselected combo box gives an empty FileName, and
        /// CheckAction then fails to find a matching script file.
        /// </summary>
        private void SaveConfig()
        {
            config.FileName = cbPluginName.SelectedItem == null ? "" : cbPluginName.SelectedItem.ToString();

            config.VarList.Clear();
            foreach (var item in lbVarList.Items)
            {
                config.VarList.Add(item.ToString());
            }

            if (_plugin != null)
            {
                _plugin.PluginTag = JsonMapper.ToJson(config);
            }
        }

        private void LoadPythonFilesList()
        {
            // Script names are file names without .py, matching how the Python class builds the
            // path back; a missing Plugins folder makes GetFiles throw.
            string[] pyFiles = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Plugins" + Path.DirectorySeparatorChar, "*.py");
            cbPluginName.Items.Clear();
            foreach (string file in pyFiles)
            {
                this.cbPluginName.Items.Add(Path.GetFileNameWithoutExtension(file));
            }

            if (cbPluginName.Items.Count > 0)
            {
                // When called from the constructor, config still holds its defaults here, so the
                // first script is selected.
                if (cbPluginName.Items.Contains(config.FileName))
                    cbPluginName.Text = config.FileName;
                else
                    cbPluginName.SelectedIndex = 0;
            }

            lbPythonPathTips.Text = Python.PythonExePath;
        }

        private void select1_Click(object sender, EventArgs e)
        {
            // Names already in the list are skipped, so each variable appears once; the config is
            // saved even if nothing was added.
            List<string> res = ShowSelectVariableFrm.Invoke(true, true, true, true, true);
            foreach (string item in res)
            {
                if (!lbVarList.Items.Contains(item))
                {
                    lbVarList.Items.Add(item);
                }
            }
            SaveConfig();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // With nothing selected the click does nothing and the tag is not rewritten.
            if (lbVarList.SelectedItem != null)
            {
                lbVarList.Items.Remove(lbVarList.SelectedItem);

                SaveConfig();
            }
        }

        private void cbPluginName_SelectedIndexChanged(object sender, EventArgs e)
        {
            SaveConfig();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It hooks up SelectedIndexChanged, which is why the constructor unhooks
        /// it while restoring settings.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PythonUI));
            this.label1 = new System.Windows.Forms.Label();
            this.cbPluginName = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lbVarList = new System.Windows.Forms.ListBox();
            this.select1 = new Lv.UI.Select();
            this.btnRemove = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.lbPythonPathTips = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "Python文件：";
            // 
            // cbPluginName
            // 
            this.cbPluginName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPluginName.FormattingEnabled = true;
            this.cbPluginName.Location = new System.Drawing.Point(96, 17);
            this.cbPluginName.Name = "cbPluginName";
            this.cbPluginName.Size = new System.Drawing.Size(251, 20);
            this.cbPluginName.TabIndex = 3;
            this.cbPluginName.SelectedIndexChanged += new System.EventHandler(this.cbPluginName_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(83, 12);
            this.label2.TabIndex = 9;
            this.label2.Text = "传入PHP变量：";
            // 
            // lbVarList
            // 
            this.lbVarList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbVarList.FormattingEnabled = true;
            this.lbVarList.ItemHeight = 12;
            this.lbVarList.Location = new System.Drawing.Point(96, 49);
            this.lbVarList.Name = "lbVarList";
            this.lbVarList.Size = new System.Drawing.Size(251, 86);
            this.lbVarList.TabIndex = 10;
            // 
            // select1
            // 
            this.select1.BackColor = System.Drawing.SystemColors.Window;
            this.select1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("select1.BackgroundImage")));
            this.select1.Location = new System.Drawing.Point(353, 50);
            this.select1.Name = "select1";
            this.select1.Size = new System.Drawing.Size(10, 11);
            this.select1.TabIndex = 11;
            this.select1.Click += new System.EventHandler(this.select1_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(354, 111);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 12;
            this.btnRemove.Text = "移除变量";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(25, 142);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 12);
            this.label3.TabIndex = 13;
            this.label3.Text = "环境路径：";
            // 
            // lbPythonPathTips
            // 
            this.lbPythonPathTips.AutoSize = true;
            this.lbPythonPathTips.Location = new System.Drawing.Point(99, 142);
            this.lbPythonPathTips.Name = "lbPythonPathTips";
            this.lbPythonPathTips.Size = new System.Drawing.Size(0, 12);
            this.lbPythonPathTips.TabIndex = 14;
            // 
            // PythonUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lbPythonPathTips);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.select1);
            this.Controls.Add(this.lbVarList);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbPluginName);
            this.Controls.Add(this.label1);
            this.Name = "PythonUI";
            this.Size = new System.Drawing.Size(478, 232);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
