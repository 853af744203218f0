/*
 * Shows a read-only, fixed-width, scrolling text window that diagnostic messages are appended to.
 * WriteDiag can be called from a worker thread, because it marshals the append onto the form's UI
 * thread.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Pelroria.Windows.Forms;

public class FormDiagnostics : Form
{
    private IContainer components;
    public TextBox textBox1;

    public FormDiagnostics()
    {
        InitializeComponent();

        WriteDiagnosticText += OnWriteDiag;
    }

    private void OnWriteDiag(string msg)
    {
        textBox1.AppendText(msg);
    }

    /// <summary>
    /// Messages that arrive while the form is hidden are dropped. The event only decides whether to
    /// write; the text is appended by calling OnWriteDiag directly, not by raising the event.
    /// </summary>
    public void WriteDiag(string msg)
    {
        if (!Visible)
            return;

        var evt = WriteDiagnosticText;
        if (evt != null)
        {
            if (textBox1.InvokeRequired)
            {
                Invoke(new WriteDiagHandler(OnWriteDiag), msg);
            }
            else
            {
                OnWriteDiag(msg);
            }
        }
    }

    public event WriteDiagHandler WriteDiagnosticText;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        textBox1 = new TextBox();
        SuspendLayout();
        //
        // textBox1
        //
        textBox1.Dock = DockStyle.Fill;
        textBox1.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        textBox1.Location = new Point(8, 8);
        textBox1.Margin = new Padding(0);
        textBox1.Multiline = true;
        textBox1.Name = "textBox1";
        textBox1.ReadOnly = true;
        textBox1.ScrollBars = ScrollBars.Both;
        textBox1.Size = new Size(600, 339);
        textBox1.TabIndex = 0;
        textBox1.WordWrap = false;
        //
        // FormDiagnostics
        //
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(616, 355);
        Controls.Add(textBox1);
        Name = "FormDiagnostics";
        Padding = new Padding(8);
        StartPosition = FormStartPosition.Manual;
        Text = "Diagnostics";
        ResumeLayout(false);
        PerformLayout();
    }
}
