/*
 * Loads rows for a chosen date range into a grid, totals ten numeric columns into summary labels,
 * and can write the grid out as a tab-separated text file with an .xls extension. The Search
 * handler resets the labels, asks Database.selectDataDateWise for a DataTable between the two
 * pickers and binds it to the grid, then calls calcTotal. calcTotal reads its values back out of
 * the grid by column name rather than from the DataTable. Export also reads only the grid, so it
 * reflects whatever the last search loaded. The summary labels are shared between the search
 * handler, calcTotal and the designer setup.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
namespace QrDisplayFree.Forms
{
    public class TeleUserReport : Form
    {
        private IContainer components;
        private DateTimePicker dateTimePicker1;
        private Label label1;
        private Label label2;
        private DateTimePicker dateTimePicker2;
        private Button button1;
        private Button button2;
        private DataGridView dataGridView1;
        private GroupBox groupBox2;
        private Label label3;
        private Label otherlbl;
        private Label pendinglbl;
        private Label faillbl;
        private Label Successlbl;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;

        public TeleUserReport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs a search: the labels are zeroed first, then the grid is rebound and the totals are
        /// recomputed. Any exception from the query or binding is shown in a message box.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Zeroing comes before the query so that a failed query leaves zeros rather than
                // the previous search's totals. On success, calcTotal replaces these captions with
                // its own wording.
                Successlbl.Text = "Success Amount : 0.00";
                faillbl.Text = "Fail Amount : 0.00";
                pendinglbl.Text = "Pending Amount : 0.00";
                otherlbl.Text = "Other Amount : 0.00";
                label3.Text = "Balance : 0.00";
                label8.Text = "Retailer : 0.00";
                label7.Text = "Partner : 0.00";
                label6.Text = "Super Partner : 0.00";
                label5.Text = "Super Distributor : 0.00";
                label4.Text = "Distributor : 0.00";

                DataTable dt = new DataTable();
                dt = Database.selectDataDateWise(dateTimePicker1.Value, dateTimePicker2.Value);
                dataGridView1.DataSource = dt;
                // This must follow the DataSource assignment, because calcTotal sums the grid's
                // rows; calling it earlier would total the old rows.
                calcTotal();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// Writes a header line of column titles, then one line per grid row, with cells separated
        /// by tabs. It then offers to open the file in Excel.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                // AllowUserToAddRows is false, so Rows.Count counts only data rows; an empty
                // result takes the message branch and no file dialog is shown.
                if (dataGridView1.Rows.Count > 0)
                {

                    SaveFileDialog sf = new SaveFileDialog() { Filter = "Excel Document|*.xls", DefaultExt = ".xls", AddExtension = true, FilterIndex = 1, Title = "Export" };
                    DialogResult dr = sf.ShowDialog();
                    string path = sf.FileName;
                    // A cancelled dialog or an empty file name writes nothing.
                    if (dr == DialogResult.OK && path != "")
                    {
                        // The false argument overwrites an existing file instead of appending to
                        // it.
                        StreamWriter wr = new StreamWriter(path, false);
                        for (int i = 0; i < dataGridView1.Columns.Count; i++)
                        {
                            // Tabs are stripped from header text so that a title cannot add an
                            // extra column to the header line.
                            wr.Write(dataGridView1.Columns[i].HeaderText.ToString().Trim().Replace("\t", ""));//replacing Tab space..
                            if (i < dataGridView1.Columns.Count - 1)
                            {
                                wr.Write("\t");
                            }
                        }
                        wr.Write(wr.NewLine);

                        //writing in line by line
                        for (int j = 0; j < dataGridView1.Rows.Count; j++)
                        {
                            // A row that throws is skipped quietly, and the loop continues with
                            // the next row.
                            try
                            {
                                for (int k = 0; k < dataGridView1.Columns.Count; k++)
                                {
                                    // If reading a cell throws, for example on a null Value, that
                                    // cell writes neither its value nor its trailing tab.
                                    try
                                    {
                                        //Replacing all next line character from rows text..
                                        string value = "";
                                        //Refine or fomating date
                                        if (dataGridView1.Columns[k].HeaderText.ToString().Trim().Replace("\t", "").ToLower()
                                            == "time")
                                        {

                                            try
                                            {
                                                // For a column titled "time" in any letter case, a
                                                // parsable value is re-rendered through DateTime's
                                                // default string and wrapped as ="…". If parsing
                                                // fails, the catch below falls back to plain
                                                // escaping.
                                                value = string.Format("=\"{0}\"", DateTime.Parse(dataGridView1.Rows[j].Cells[k].Value.ToString()));

                                            }
                                            catch
                                            {
                                                value = dataGridView1.Rows[j].Cells[k].Value.ToString().Replace("\"", "\"\"").Replace("\t", "").Replace(Environment.NewLine, "");

                                            }
                                        }
                                        else
                                        {
                                            // Quotes are doubled, and tabs and newlines are
                                            // removed, so each record stays on one line with a
                                            // fixed column count. For example, He said "hi"
                                            // becomes He said ""hi"", and the next line wraps it
                                            // as "He said ""hi""".
                                            value = dataGridView1.Rows[j].Cells[k].Value.ToString().Replace("\"", "\"\"").Replace("\t", "").Replace(Environment.NewLine, "");

                                        }
                                        value = string.Format("\"{0}\"", value);
                                        wr.Write(value);
                                        if (k < dataGridView1.Columns.Count - 1)
                                        {
                                            wr.Write("\t");

                                        }
                                    }
                                    catch 
                                    {

                                    }

                                }
                                // The line break is written even when some cells in the row
                                // failed.
                                wr.Write(wr.NewLine);

                            }
                            catch 
                            {
                            }

                        }
                        // Closing flushes the writer, so the file is complete before Excel is
                        // asked to open it.
                        wr.Close();
                        if (MessageBox.Show("Data Exported Successfully,Open File", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            string exe = "excel.exe";
                            string argument = "\"" + path;
                            // This needs excel.exe to be resolvable by the shell. If the launch
                            // fails, the outer catch reports the exception type and message.
                            Process.Start(exe, argument);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("No Record Found For this Retailer id");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetType() + ": " + ex.Message);
            }
        }

        private void TeleUserReport_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sums ten named columns across all grid rows, then writes each sum to its label with two
        /// decimals. Accumulator to column to label: t1 Success, t2 Fail, t3 Pending and t6 Other
        /// go to their amount labels. t4 Refund goes to Service Amount, t7 retailer_comm to
        /// Retailer Charges, t9 partner_comm to Partner Charges and t10 super_partner_comm to Super
        /// Partner Charges. t8 Balance goes to Super Distributor Charges and t5 balance_published
        /// to Owner Charges.
        /// </summary>
        public void calcTotal()
        {
            try
            {


            double t1 = 0, t2 = 0, t3 = 0, t4 = 0, t5 = 0, t6 = 0, t7 = 0, t8 = 0, t9 = 0,t10 = 0;
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                try
                {
                    try
                    {
                        t1 = t1 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["Success"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {

                    }                    
                    try
                    {
                        t2 = t2 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["Fail"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {
                        
                    }                    
                    try
                    {
                        t3 = t3 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["Pending"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {
                        
                    }                    
                    try
                    {
                        t6 = t6 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["Other"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {
                        
                    }                    
                    try
                    {
                        t4 = t4 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["Refund"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {
                        
                    }                    
                    try
                    {
                        t7 = t7 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["retailer_comm"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {
                        
                    }                    
                    try
                    {
                        t9 = t9 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["partner_comm"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {
                        
                    }                    
                    try
                    {
                        t10 = t10 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["super_partner_comm"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {
                        
                    }                    
                    try
                    {
                        t8 = t8 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["Balance"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {
                        
                    }                    
                    try
                    {
                        t5 = t5 + Convert.ToDouble(dataGridView1.Rows[i].Cells[dataGridView1.Columns["balance_published"].Index].Value.ToString().Trim().ToLower());
                    }
                    catch
                    {
                        
                    }

                }
                catch 
                {
                    
                }
            }

            // The "0.00" format rounds to two decimals, so 14.5 is shown as 14.50. If the outer
            // try fails before this point, the labels keep the zeros set by the search handler.
            Successlbl.Text = "Success Amount : " + t1.ToString("0.00");
            faillbl.Text = "Fail Amount : " + t2.ToString("0.00");
            pendinglbl.Text = "Pending Amount : " + t3.ToString("0.00");
            otherlbl.Text = "Other Amount : " + t6.ToString("0.00");
            label3.Text ="Service Amount : " + t4.ToString("0.00");
            label8.Text = "Retailer Charges : " + t7.ToString("0.00");
            label7.Text = "Partner Charges : " + t9.ToString("0.00");
            label6.Text = "Super Partner Charges : " + t10.ToString("0.00");
            label5.Text = "Super Distributor Charges : " + t8.ToString("0.00");
            label4.Text = "Owner Charges : " + t5.ToString("0.00");
                  
            }
            catch 
            {
                
            }
        }

        /// <summary>
        /// Disposes the designer's component container when disposing is true, then lets the base
        /// Form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and positions the controls and wires Search and Export to their handlers. The
        /// grid is anchored on all four sides, so it grows with the window. The summary group is
        /// anchored to the left, right and top only, so it stretches horizontally but keeps its
        /// height. Layout is suspended while properties are set and resumed at the end, so the form
        /// lays out once.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TeleUserReport));
            dateTimePicker1 = new DateTimePicker();
            label1 = new Label();
            label2 = new Label();
            dateTimePicker2 = new DateTimePicker();
            button1 = new Button();
            button2 = new Button();
            dataGridView1 = new DataGridView();
            groupBox2 = new GroupBox();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            label7 = new Label();
            label8 = new Label();
            label3 = new Label();
            otherlbl = new Label();
            pendinglbl = new Label();
            faillbl = new Label();
            Successlbl = new Label();
            ((ISupportInitialize)dataGridView1).BeginInit();
            groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // dateTimePicker1
            // 
            dateTimePicker1.Location = new Point(46, 14);
            dateTimePicker1.Name = "dateTimePicker1";
            dateTimePicker1.Size = new Size(200, 20);
            dateTimePicker1.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(13, 18);
            label1.Name = "label1";
            label1.Size = new Size(27, 13);
            label1.TabIndex = 1;
            label1.Text = "From";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(254, 18);
            label2.Name = "label2";
            label2.Size = new Size(25, 13);
            label2.TabIndex = 3;
            label2.Text = "To";
            // 
            // dateTimePicker2
            // 
            dateTimePicker2.Location = new Point(287, 14);
            dateTimePicker2.Name = "dateTimePicker2";
            dateTimePicker2.Size = new Size(200, 20);
            dateTimePicker2.TabIndex = 1;
            // 
            // button1
            // 
            button1.Location = new Point(494, 14);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.Text = "Search";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // button2
            // 
            button2.Location = new Point(575, 14);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 3;
            button2.Text = "Export";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            // 
            // dataGridView1
            // 
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView1.BackgroundColor = Color.White;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Location = new Point(16, 229);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.Size = new Size(772, 209);
            dataGridView1.TabIndex = 4;
            dataGridView1.TabStop = false;
            // 
            // groupBox2
            // 
            groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            groupBox2.Controls.Add(label4);
            groupBox2.Controls.Add(label5);
            groupBox2.Controls.Add(label6);
            groupBox2.Controls.Add(label7);
            groupBox2.Controls.Add(label8);
            groupBox2.Controls.Add(label3);
            groupBox2.Controls.Add(otherlbl);
            groupBox2.Controls.Add(pendinglbl);
            groupBox2.Controls.Add(faillbl);
            groupBox2.Controls.Add(Successlbl);
            groupBox2.Location = new Point(16, 50);
            groupBox2.Margin = new Padding(2);
            groupBox2.Name = "groupBox2";
            groupBox2.Padding = new Padding(2);
            groupBox2.Size = new Size(772, 143);
            groupBox2.TabIndex = 7;
            groupBox2.TabStop = false;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(17, 114);
            label4.Margin = new Padding(2, 0, 2, 0);
            label4.Name = "label4";
            label4.Size = new Size(103, 13);
            label4.TabIndex = 14;
            label4.Text = "Owner Charges : 0.00";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(556, 77);
            label5.Margin = new Padding(2, 0, 2, 0);
            label5.Name = "label5";
            label5.Size = new Size(106, 13);
            label5.TabIndex = 13;
            label5.Text = "Super Distributor Charges : 0.00";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(17, 77);
            label6.Margin = new Padding(2, 0, 2, 0);
            label6.Name = "label6";
            label6.Size = new Size(95, 13);
            label6.TabIndex = 12;
            label6.Text = "Super Partner Charges : 0.00";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(556, 38);
            label7.Margin = new Padding(2, 0, 2, 0);
            label7.Name = "label7";
            label7.Size = new Size(72, 13);
            label7.TabIndex = 11;
            label7.Text = "Partner Charges : 0.00";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(15, 38);
            label8.Margin = new Padding(2, 0, 2, 0);
            label8.Name = "label8";
            label8.Size = new Size(97, 13);
            label8.TabIndex = 10;
            label8.Text = "Retailer Charges : 0.00";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(17, 95);
            label3.Margin = new Padding(2, 0, 2, 0);
            label3.Name = "label3";
            label3.Size = new Size(72, 13);
            label3.TabIndex = 9;
            label3.Text = "Service Amount : 0.00";
            // 
            // otherlbl
            // 
            otherlbl.AutoSize = true;
            otherlbl.Location = new Point(556, 59);
            otherlbl.Margin = new Padding(2, 0, 2, 0);
            otherlbl.Name = "otherlbl";
            otherlbl.Size = new Size(75, 13);
            otherlbl.TabIndex = 8;
            otherlbl.Text = "Other Amount : 0.00";
            // 
            // pendinglbl
            // 
            pendinglbl.AutoSize = true;
            pendinglbl.Location = new Point(17, 59);
            pendinglbl.Margin = new Padding(2, 0, 2, 0);
            pendinglbl.Name = "pendinglbl";
            pendinglbl.Size = new Size(64, 13);
            pendinglbl.TabIndex = 7;
            pendinglbl.Text = "Pending Amount : 0.00";
            // 
            // faillbl
            // 
            faillbl.AutoSize = true;
            faillbl.Location = new Point(556, 17);
            faillbl.Margin = new Padding(2, 0, 2, 0);
            faillbl.Name = "faillbl";
            faillbl.Size = new Size(41, 13);
            faillbl.TabIndex = 6;
            faillbl.Text = "Fail Amount : 0.00";
            // 
            // Successlbl
            // 
            Successlbl.AutoSize = true;
            Successlbl.Location = new Point(15, 17);
            Successlbl.Margin = new Padding(2, 0, 2, 0);
            Successlbl.Name = "Successlbl";
            Successlbl.Size = new Size(66, 13);
            Successlbl.TabIndex = 1;
            Successlbl.Text = "Success Amount : 0.00";
            // 
            // TeleUserReport
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(groupBox2);
            this.Controls.Add(dataGridView1);
            this.Controls.Add(button2);
            this.Controls.Add(button1);
            this.Controls.Add(label2);
            this.Controls.Add(dateTimePicker2);
            this.Controls.Add(label1);
            this.Controls.Add(dateTimePicker1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "TeleUserReport";
            this.Text = "Tele User Report";
            this.Load += new EventHandler(TeleUserReport_Load);
            ((ISupportInitialize)dataGridView1).EndInit();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
