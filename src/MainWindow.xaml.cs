/*
 * Lets the user pick a serial port, open it, and exchange short ASCII frames with a device: each
 * request is 7 data bytes, a 16-bit sum of those bytes (high byte first), then CR LF. Buttons
 * disable the ssf control and start a worker thread, and each worker follows the same order: it
 * clears the shared rx, rxs and rxf1, writes its frame, polls rxf1 for about two seconds, and then
 * checks the reply's header, CR LF and checksum. MySerialReceived runs on the port's thread and is
 * the only code that fills rx and raises rxf1. Workers reach controls only through
 * Dispatcher.Invoke, and re-enable ssf when they finish.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;
using System.Threading;

namespace 유가표시기
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Port settings are applied in Button_Click_1 each time the port is opened, so this
        /// instance is reused across open and close cycles.
        /// </summary>
        SerialPort serial1 = new SerialPort();
        /// <summary>
        /// Reply buffer shared by the receive handler and the exchange that is running. A 조회 reply
        /// with nine entries ends at index 5*9+7 = 52, inside the 60 bytes.
        /// </summary>
        byte[] rx = new byte[60];
        /// <summary>
        /// Number of valid bytes in rx. Each request resets it to 0, and the receive handler
        /// advances it.
        /// </summary>
        int rxs;
        /// <summary>
        /// One row per entry of the last accepted 조회 reply: column 0 holds the type digit and
        /// column 1 the four-digit value. Nine rows match the largest count a single ASCII digit
        /// can give.
        /// </summary>
        int[,] yd = new int[9, 2];
        /// <summary>
        /// Entry count of the last accepted 조회 reply, taken from rx[3].
        /// </summary>
        int yc = 0;
        /// <summary>
        /// Raised by the receive handler once the buffered bytes end in CR LF and cleared before
        /// each request; the worker threads poll it instead of waiting on an event.
        /// </summary>
        bool rxf1 = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When combo2's selection changes, its text is replaced by the value column of the
        /// matching yd row. The lower-bound check skips index -1, which is the selection after the
        /// items are cleared.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox s = sender as ComboBox;
            if (s == combo2)
            {
                int index = combo2.SelectedIndex;
                if (0 <= index && index <= 9)
                {
                    s.Text = yd[combo2.SelectedIndex,1].ToString();
                }
            }
        }

        /// <summary>
        /// Rebuilds combo1 from the port names the system reports, clearing it first so that
        /// repeated refreshes don't add duplicates; it runs at load and from Button_Click_4.
        /// </summary>
        void portload()
        {
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            combo1.Items.Clear();
            foreach (string port in ports)
            {
                combo1.Items.Add(port);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            portload();
        }

        private void MySerialReceived(object s, EventArgs e)
        {
            // This runs on the port's own thread. A reply can arrive in several pieces, so each
            // piece is added after the last one, as far as rx has room, and the flag is raised
            // once the bytes so far end in CR LF; the waiting loops act on the data copied here.
            Int32 cnt = Math.Min(serial1.BytesToRead, rx.Length - rxs);
            // When rx is already full, cnt is 0 and the waiting bytes stay in the port's buffer.
            // For example, with rxs = 55 and 10 bytes waiting, only 5 are read.
            if (cnt > 0)
            {
                serial1.Read(rx, rxs, cnt);
                rxs += cnt;
                if (rxs >= 2 && rx[rxs - 2] == 0x0d && rx[rxs - 1] == 0x0a) rxf1 = true;
            }
        }

        /// <summary>
        /// Sends the list request, waits for the reply, validates it, and then rebuilds yd and the
        /// items of combo2 from its entries. It touches controls only through the Dispatcher.
        /// </summary>
        void 조회()
        {
            try
            {
                //0LR000{CHECKSUM}\r\n
                byte[] sb = { 0x30, 0x4C, 0x52, 0x30, 0x30, 0x30, 0x30, 0x00, 0x00, 0x0D, 0x0A };
                // The checksum is the 16-bit sum of the first seven bytes, stored high byte then
                // low byte. Here 0x30+0x4C+0x52+4×0x30 = 398 = 0x018E, so sb[7] = 0x01 and sb[8] =
                // 0x8E. Seven bytes sum to at most 1785, so the sum fits.
                UInt16 tsum = 0;
                for (int i = 0; i < 7; i++)
                {
                    tsum += sb[i];
                }
                sb[7] = (byte)(tsum / 0x100);
                sb[8] = (byte)(tsum % 0x100);
                // The resets come before Write. The flag then only reports data that arrives
                // after this request, the reply is gathered from the start of rx, and zeroing the
                // first three bytes keeps an earlier reply still in rx from passing the header check.
                rxf1 = false;
                rx[0] = 0; rx[1] = 0; rx[2] = 0; rxs = 0;
                serial1.Write(sb, 0, 11);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate {
                    wait.Visibility = Visibility.Visible;
                }));
                // Polls every 10 ms, at most 200 times (about two seconds). A count that has run
                // down to 0 is treated as no reply.
                int cnt = 200;
                while (rxf1 == false && cnt > 0)
                {
                    cnt--;
                    Thread.Sleep(10);
                }
                if (cnt == 0)
                {
                    // On timeout, a message is shown and the port is closed, with the controls
                    // reset the same way as in the close branch of Button_Click_1.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        MessageBox.Show("응답 없음.");
                        serial1.Close();
                        button1.Content = "열기";
                        combo1.IsEnabled = true;
                        조회버튼.IsEnabled = true;
                        ssf.IsEnabled = false;
                        return;
                    }));
                }
                else
                {
                    // The reply must begin with the same '0' 'L' as the request and carry 0x41 as
                    // its third byte. A third byte of 0x45 is reported as an error, with rx[6]
                    // turned from an ASCII digit into the number shown.
                    if (!(rx[0] == 0x30 && rx[1] == 0x4c) || (rx[2] != 0x41))
                    {
                        if (rx[2] == 0x45)
                            throw new Exception("에러코드를 수신함." + "코드" + (rx[6] - 0x30).ToString() + "\r\n");
                        else
                            throw new Exception("비정상적인 데이터를 수신함.(헤더 부분)" + "\r\n");
                    }
                    // rx[3] is an ASCII digit holding the entry count, so '2' (0x32) gives 2.
                    int cnt2 = rx[3] - 0x30;
                    // The reply length depends on the entry count n in rx[3]. There are 4 header
                    // bytes, 5 bytes per entry, 2 checksum bytes, then CR LF, so lfIndex = 5n+7 is
                    // the index of LF. For n = 2 the entries fill rx[4..13], the checksum
                    // rx[14..15], CR rx[16] and LF rx[17].
                    int lfIndex = (((rx[3] - 0x30) * 5) + 7);
                    if (rx[lfIndex - 1] != 0x0d || rx[lfIndex ] != 0x0a)
                        throw new Exception("비정상적인 데이터를 수신함.(줄바꿈 부분)" + "\r\n");
                    tsum = 0;
                    // The reply checksum covers every byte before the checksum pair, rx[0] through
                    // rx[lfIndex-4]. For n = 2 it sums rx[0..13] and compares the total with
                    // rx[14]*256 + rx[15].
                    for (int i = 0; i < (lfIndex - 3); i++)
                        tsum += rx[i];
                    if (tsum != rx[lfIndex - 3] *0x100 + rx[lfIndex - 2])
                        throw new Exception("비정상적인 데이터를 수신함.(체크섬)" + "\r\n");
                    // yc and yd change only after the header, line end and checksum have all
                    // passed, so a rejected reply leaves the previous table in place.
                    yc = cnt2;
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        // combo2 is emptied before the loop adds one item per entry, so its item
                        // positions match the rows of yd.
                        combo2.Items.Clear();
                    }));
                    string yujong = "";
                    for (byte i = 0; i < yc; i++) {
                        // Each entry is five ASCII digits: the type digit, then four value digits
                        // with the most significant first. For example, "21590" at rx[4..8] gives
                        // type 2 and value 2*0 + 1*1000 + 5*100 + 9*10 + 0 = 1590.
                        yd[i, 0] = rx[(5 * i)+4]-0x30;
                        yd[i, 1] = (rx[(5 * i) + 5] - 0x30) * 1000 + (rx[(5 * i) + 6] - 0x30) * 100 + (rx[(5 * i) + 7] - 0x30) * 10 + (rx[(5 * i) + 8] - 0x30);
                        // Type digits 0 to 5 choose the item name. A digit outside that range
                        // matches no case and leaves yujong as it was.
                        switch (yd[i, 0]) {
                            case 0:
                                yujong = "휘발유";
                                break;
                            case 1:
                                yujong = "고급휘발유";
                                break;
                            case 2:
                                yujong = "경유";
                                break;
                            case 3:
                                yujong = "등유";
                                break;
                            case 4:
                                yujong = "LPG";
                                break;
                            case 5:
                                yujong = "요소수";
                                break;
                        }
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                        {
                            combo2.Items.Add(yujong);
                        }));
                    }

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        ssf.IsEnabled = true;
                        // Selecting the first item raises ComboBox_SelectionChanged, which puts
                        // that entry's value into combo2's text.
                        combo2.SelectedIndex = 0;
                    }));
                }
                // Reached after both the timeout branch and a successful parse; on an exception,
                // the catch block hides the indicator instead.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate {
                    wait.Visibility = Visibility.Hidden;
                }));
            }
            catch (Exception er)
            {
                // Every failure above, including the header, line-end and checksum checks, ends
                // here with its message shown on the UI thread.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    MessageBox.Show("에러 발생.\r\n" + er.Message);
                    wait.Visibility = Visibility.Hidden;
                }));
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opening uses the port named in combo1's text at 9600 baud, 8 data bits, no
                // parity and one stop bit.
                if (serial1.IsOpen == false)
                {
                    serial1.PortName = combo1.Text;
                    serial1.BaudRate = 9600;
                    serial1.DataBits = 8;
                    serial1.StopBits = StopBits.One;
                    serial1.Parity = Parity.None;
                    // Removing the handler before adding it keeps exactly one subscription,
                    // however many times the port is reopened.
                    serial1.DataReceived -= new SerialDataReceivedEventHandler(MySerialReceived);
                    serial1.DataReceived += new SerialDataReceivedEventHandler(MySerialReceived);
                    serial1.Open();
                    button1.Content = "닫기";
                    combo1.IsEnabled = false;
                    // While the port is open, port choice and 조회버튼 are disabled and ssf is
                    // enabled; the close branch reverses all three.
                    조회버튼.IsEnabled = false;
                    ssf.IsEnabled = true;
                }
                else
                {
                    serial1.Close();
                    button1.Content = "열기";
                    combo1.IsEnabled = true;
                    조회버튼.IsEnabled = true;
                    ssf.IsEnabled = false;
                }
            }
            catch (Exception er)
            {
                // Any failure while opening or closing is shown and leaves the window in the closed
                // state, with port choice enabled and the tabs disabled.
                if (serial1.IsOpen) { serial1.Close(); }
                button1.Content = "열기";
                combo1.IsEnabled = true;
                조회버튼.IsEnabled = true;
                ssf.IsEnabled = false;
                MessageBox.Show("에러 발생.\r\n" + er.Message);
            }
        }

        /// <summary>
        /// Keeps only digits and caps the text at 9999. For example, "12a345" becomes "12345",
        /// which has five characters and so is replaced by "9999" with the caret moved to the end.
        /// Because the length test comes first, Convert.ToInt32 only ever sees at most four digits.
        /// </summary>
        private void box_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox s = sender as TextBox;
            s.Text = System.Text.RegularExpressions.Regex.Replace(s.Text, @"[^0-9]", "");
            if (s.Text != "")
            {
                if (s.Text.Length > 4 || Convert.ToInt32(s.Text) > 9999)
                {
                    s.Text = "9999";
                    s.Select(s.Text.Length, 0);
                }
            }
        }

        /// <summary>
        /// Writes one setting to one sub card. index picks the source combo and the command letter
        /// 'A'+index, and for indexes 2, 4 and 5 the value digit is shifted up by one so that the
        /// first choice is sent as '1'.
        /// </summary>
        void 서브전송(byte index) {
            try {
                int cardIndex = -1; 
                int valueIndex = -1;
                byte add = 0;
                // The selections are read on the UI thread. An index outside 0 to 5 leaves
                // valueIndex at -1, which the check below rejects.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    cardIndex = combo4.SelectedIndex;
                    switch (index) {
                        case 0:
                            valueIndex = combo5.SelectedIndex;
                            break;
                        case 1:
                            valueIndex = combo6.SelectedIndex;
                            break;
                        case 2:
                            valueIndex = combo7.SelectedIndex;
                            add = 1;
                            break;
                        case 3:
                            valueIndex = combo8.SelectedIndex;
                            break;
                        case 4:
                            valueIndex = combo9.SelectedIndex;
                            add = 1;
                            break;
                        case 5:
                            valueIndex = combo10.SelectedIndex;
                            add = 1;
                            break;
                    }
                }));
                if (cardIndex < 0) { throw new Exception("서브카드 번호를 지정해주세요.\r\n"); }
                if (valueIndex < 0) { throw new Exception("적용할 값을 선택해주세요.\r\n"); }
                // The frame holds the card digit '1'+cardIndex, the command letter, 0x57, three
                // '0' bytes, the value digit, the checksum and CR LF. For cardIndex 2, index 3 and
                // valueIndex 4 it starts '3','D',0x57,'0','0','0','4'.
                byte[] sb = { (byte)(0x31 + cardIndex), (byte)(index + 0x41), 0x57, 0x30, 0x30, 0x30, (byte)(valueIndex + 0x30 + add), 0, 0, 0x0d, 0x0a };
                UInt16 tsum = 0;
                for (int i = 0; i < 7; i++)
                {
                    tsum += sb[i];
                }
                sb[7] = (byte)(tsum / 0x100);
                sb[8] = (byte)(tsum % 0x100);
                // These are the same pre-write resets as in 조회, so the wait below only sees bytes
                // that answer this frame.
                rxf1 = false;
                rx[0] = 0; rx[1] = 0; rx[2] = 0; rxs = 0;
                serial1.Write(sb, 0, 11);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    ssf.IsEnabled = false;
                }));
                int cnt = 200;
                while (rxf1 == false && cnt > 0)
                {
                    cnt--;
                    Thread.Sleep(10);
                }
                if (cnt == 0)
                {
                    throw new Exception("응답 없음.\r\n");
                }
                else
                {
                    // The reply has a fixed length of 11 bytes. It must echo this request's card
                    // digit and command letter and carry 0x41 third; unlike 조회, no code digit is
                    // shown for a 0x45 reply.
                    if (!(rx[0] == sb[0] && rx[1] == sb[1]) || (rx[2] != 0x41))
                    {
                        if (rx[2] == 0x45)
                            throw new Exception("에러코드를 수신함." + "코드\r\n");
                        else
                            throw new Exception("비정상적인 데이터를 수신함.(헤더 부분)" + "\r\n");
                    }
                    if (rx[9] != 0x0d || rx[10] != 0x0a)
                        throw new Exception("비정상적인 데이터를 수신함.(줄바꿈 부분)" + "\r\n");
                    tsum = 0;
                    for (int i = 0; i < 7; i++)
                        tsum += rx[i];
                    // The reply checksum is the sum of rx[0..6] and must equal rx[7]*256 + rx[8].
                    if (tsum != rx[7] * 0x100 + rx[8])
                        throw new Exception("비정상적인 데이터를 수신함.(체크섬)" + "\r\n");
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        MessageBox.Show("적용 완료.\r\n");
                        ssf.IsEnabled = true;
                    }));

                }
            }
            catch (Exception er) {
                // ssf is re-enabled on every path: success, timeout, rejected reply or invalid
                // input.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    MessageBox.Show("에러 발생.\r\n" + er.Message);
                    ssf.IsEnabled = true;
                }));
            }
        }

        /// <summary>
        /// Asks the device for a four-digit reading and shows it. The request's checksum is
        /// 0x30+0x47+0x52+4×0x30 = 393 = 0x0189.
        /// </summary>
        void 조도읽기() {
            try
            {
                //0GR000{CHECKSUM}\r\n
                byte[] sb = { 0x30, 0x47, 0x52, 0x30, 0x30, 0x30, 0x30, 0x00, 0x00, 0x0D, 0x0A };
                UInt16 tsum = 0;
                for (int i = 0; i < 7; i++)
                {
                    tsum += sb[i];
                }
                sb[7] = (byte)(tsum / 0x100);
                sb[8] = (byte)(tsum % 0x100);
                rxf1 = false;
                rx[0] = 0; rx[1] = 0; rx[2] = 0; rxs = 0;
                serial1.Write(sb, 0, 11);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    ssf.IsEnabled = false;
                }));
                int cnt = 200;
                while (rxf1 == false && cnt > 0)
                {
                    cnt--;
                    Thread.Sleep(10);
                }
                if (cnt == 0)
                {
                    throw new Exception("응답 없음.\r\n");
                }
                else
                {
                    if (!(rx[0] == sb[0] && rx[1] == sb[1]) || (rx[2] != 0x41))
                    {
                        if (rx[2] == 0x45)
                            throw new Exception("에러코드를 수신함." + "코드\r\n");
                        else
                            throw new Exception("비정상적인 데이터를 수신함.(헤더 부분)" + "\r\n");
                    }
                    if (rx[9] != 0x0d || rx[10] != 0x0a)
                        throw new Exception("비정상적인 데이터를 수신함.(줄바꿈 부분)" + "\r\n");
                    tsum = 0;
                    for (int i = 0; i < 7; i++)
                        tsum += rx[i];
                    if (tsum != rx[7] * 0x100 + rx[8])
                        throw new Exception("비정상적인 데이터를 수신함.(체크섬)" + "\r\n");
                    // The four ASCII digits in rx[3..6] form the reading, so '0','3','5','0' gives
                    // 350.
                    int jodo = (rx[3] - 0x30) * 1000 + (rx[4] - 0x30) * 100 + (rx[5] - 0x30) * 10 + (rx[6] - 0x30);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        MessageBox.Show("현재 조도는 "+ jodo.ToString()+ " lux 입니다. \r\n");
                        ssf.IsEnabled = true;
                    }));

                }
            }
            catch (Exception er)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    MessageBox.Show("에러 발생.\r\n" + er.Message);
                    ssf.IsEnabled = true;
                }));
            }
        }

        /// <summary>
        /// Sends the automatic-brightness settings. With radio1 checked it sends five frames, with
        /// radio2 checked it sends only the mode frame, and each frame gets its own reply check.
        /// </summary>
        void 자동밝기정보전송()
        {
            try
            {
                // 9 marks that neither radio button is checked. The UI-thread block replaces it
                // with 0 for radio1 or 1 for radio2.
                byte mode = 9;
                int min=-1;
                int max = -1;
                int minBrightness = -1;
                int maxBrightness = -1;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    if (radio1.IsChecked == true) {
                        mode = 0;
                        // An empty box leaves the value at -1, which the range checks below
                        // reject.
                        if(box2.Text!="") min = Convert.ToInt16(box2.Text);
                        if (box3.Text != "") max = Convert.ToInt16(box3.Text);
                        minBrightness = combo2.SelectedIndex;
                        maxBrightness = combo3.SelectedIndex;
                    }
                    else if (radio2.IsChecked == true) {
                        mode = 1;
                    }
                    else mode = 9;
                }));
                if (mode == 9) { throw new Exception("자동밝기 사용 여부를 체크해주세요.\r\n"); }
                if (mode == 0) {
                    // These checks run only in mode 0: the minimum must be 0 to 9999, the maximum
                    // 1 to 9999, and both brightness selections must be made.
                    if ((min < 0)||(min>9999)) { throw new Exception("최소측정 값을 확인해주세요.\r\n"); }
                    if ((max < 1) || (max > 9999)) { throw new Exception("최대측정 값을 확인해주세요.\r\n"); }
                    if (minBrightness == -1) { throw new Exception("최소출력 밝기를 선택해주세요.\r\n"); }
                    if (maxBrightness == -1) { throw new Exception("최대출력 밝기를 선택해주세요.\r\n"); }
                }
                int txcnt = 1;
                // All five frames start as copies of one. They differ in the command letter at [1]
                // and the digits at [3..6]: B carries the mode digit, C and D the minimum and
                // maximum, and E and F the two brightness selections.
                byte[,] send = new byte[5, 11];
                byte[] one = { 0x30, 0, 0x57, 0x30, 0x30, 0x30, 0x30, 0, 0, 0x0d, 0x0a };
                for (int i = 0; i < 5; i++) {
                    for (int j = 0; j < 11; j++) {
                        send[i, j] = one[j];
                    }
                }
                send[0, 1] = 0x42;
                send[0, 6] += mode;
                if (mode == 0) { 
                    txcnt = 5;
                    send[1, 1] = 0x43;
                    // Each digit is added to the template's '0'. For example, min = 250 gives 0,
                    // 2, 5, 0, so bytes 3 to 6 become "0250".
                    send[1, 3] += (byte)((min / 1000) % 10);
                    send[1, 4] += (byte)((min / 100) % 10);
                    send[1, 5] += (byte)((min / 10) % 10);
                    send[1, 6] += (byte)(min % 10);
                    send[2, 1] = 0x44;
                    send[2, 3] += (byte)((max / 1000) % 10);
                    send[2, 4] += (byte)((max / 100) % 10);
                    send[2, 5] += (byte)((max / 10) % 10);
                    send[2, 6] += (byte)(max % 10);
                    send[3, 1] = 0x45;
                    // The selected index is sent plus one, so the first brightness choice goes out
                    // as '1'.
                    send[3, 6] += (byte)(minBrightness+1);

                    send[4, 1] = 0x46;
                    send[4, 6] += (byte)(maxBrightness+1);
                }
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    ssf.IsEnabled = false;
                }));
                // Each frame gets its own checksum, reset, wait and reply check. The first failure
                // throws, so the later frames are not sent, and the message names the frame by its
                // 0-based number a.
                for (int a = 0; a < txcnt; a++) {
                    UInt16 tsum = 0;
                    for (int i = 0; i < 7; i++)
                    {
                        tsum += send[a,i];
                    }
                    send[a, 7] = (byte)(tsum / 0x100);
                    send[a, 8] = (byte)(tsum % 0x100);
                    rxf1 = false;
                    rx[0] = 0; rx[1] = 0; rx[2] = 0; rxs = 0;
                    // The frame is copied into the one-dimensional array one because Write takes a
                    // byte[]; the template is no longer needed by this point.
                    for (int i = 0; i < 11; i++)
                    {
                        one[i] = send[a, i];
                    }
                    serial1.Write(one, 0, 11);
                    int cnt = 200;
                    while (rxf1 == false && cnt > 0)
                    {
                        cnt--;
                        Thread.Sleep(10);
                    }
                    if (cnt == 0)
                    {
                        throw new Exception("응답 없음.(" + a.ToString() + "번 데이터) \r\n");
                    }
                    else
                    {
                        if (!(rx[0] == one[0] && rx[1] == one[1]) || (rx[2] != 0x41))
                        {
                            if (rx[2] == 0x45)
                                throw new Exception("에러코드를 수신함.(" + a.ToString() + "번 데이터) \r\n");
                            else
                                throw new Exception("비정상적인 데이터를 수신함.(헤더 부분)(" + a.ToString() + "번 데이터) \r\n");
                        }
                        if (rx[9] != 0x0d || rx[10] != 0x0a)
                            throw new Exception("비정상적인 데이터를 수신함.(줄바꿈 부분)(" + a.ToString() + "번 데이터) \r\n");
                        tsum = 0;
                        for (int i = 0; i < 7; i++)
                            tsum += rx[i];
                        if (tsum != rx[7] * 0x100 + rx[8])
                            throw new Exception("비정상적인 데이터를 수신함.(체크섬)(" + a.ToString() + "번 데이터) \r\n");

                    }
                    // Waits 100 ms after each accepted reply before sending the next frame.
                    Thread.Sleep(100);
                }
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    MessageBox.Show("적용 완료.\r\n");
                    ssf.IsEnabled = true;
                }));
            }
            catch (Exception er)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    MessageBox.Show("에러 발생.\r\n" + er.Message);
                    ssf.IsEnabled = true;
                }));
            }
        }

        /// <summary>
        /// Sends the count from box1 as a single digit in a '0','A' frame and checks the 11-byte
        /// reply the same way 서브전송 does.
        /// </summary>
        void 메인서브카드수전송()
        {
            try
            {
                short count = 0;
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    if (box1.Text != "") count = Convert.ToInt16(box1.Text);
                }));
                // The count is sent as one ASCII digit, so only 1 to 9 is accepted. An empty box
                // leaves count at 0, which is rejected.
                if (count < 1 || count > 9) { throw new Exception("입력 값이 이상합니다.\r\n"); }
                // The count becomes one ASCII digit, so for example 4 is sent as 0x34.
                byte[] sb = { 0x30, 0x41, 0x57, 0x30, 0x30, 0x30, (byte)(count+0x30), 0, 0, 0x0D, 0x0A };
                UInt16 tsum = 0;
                for (int i = 0; i < 7; i++)
                {
                    tsum += sb[i];
                }
                sb[7] = (byte)(tsum / 0x100);
                sb[8] = (byte)(tsum % 0x100);
                rxf1 = false;
                rx[0] = 0; rx[1] = 0; rx[2] = 0; rxs = 0;
                serial1.Write(sb, 0, 11);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    ssf.IsEnabled = false;
                }));
                int cnt = 200;
                while (rxf1 == false && cnt > 0)
                {
                    cnt--;
                    Thread.Sleep(10);
                }
                if (cnt == 0)
                {
                    throw new Exception("응답 없음.\r\n");
                }
                else
                {
                    if (!(rx[0] == sb[0] && rx[1] == sb[1]) || (rx[2] != 0x41))
                    {
                        if (rx[2] == 0x45)
                            throw new Exception("에러코드를 수신함." + "코드\r\n");
                        else
                            throw new Exception("비정상적인 데이터를 수신함.(헤더 부분)" + "\r\n");
                    }
                    if (rx[9] != 0x0d || rx[10] != 0x0a)
                        throw new Exception("비정상적인 데이터를 수신함.(줄바꿈 부분)" + "\r\n");
                    tsum = 0;
                    for (int i = 0; i < 7; i++)
                        tsum += rx[i];
                    if (tsum != rx[7] * 0x100 + rx[8])
                        throw new Exception("비정상적인 데이터를 수신함.(체크섬)" + "\r\n");
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        MessageBox.Show("적용 완료.\r\n");
                        ssf.IsEnabled = true;
                    }));

                }
            }
            catch (Exception er)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    MessageBox.Show("에러 발생.\r\n" + er.Message);
                    ssf.IsEnabled = true;
                }));
            }
    
        }

        private void 자동밝기_버튼(object sender, RoutedEventArgs e)
        {
            // Each exchange blocks while it polls for the reply, so it runs on its own thread to
            // keep the window responsive. The tabs are disabled before the thread starts, so a
            // second click cannot start an exchange that shares rx and the flag with this one.
            ssf.IsEnabled = false;
            Thread th1 = new Thread(자동밝기정보전송);
            th1.Start();
        }

        /// <summary>
        /// This follows the same pattern as 자동밝기_버튼: ssf is disabled first, and the exchange runs
        /// on a new thread.
        /// </summary>
        private void 서브카드수_버튼(object sender, RoutedEventArgs e)
        {
            ssf.IsEnabled = false;
            Thread th = new Thread(메인서브카드수전송);
            th.Start();
        }

        private void 조도읽기_버튼(object sender, RoutedEventArgs e)
        {
            ssf.IsEnabled = false;
            Thread th = new Thread(조도읽기);
            th.Start();
        }

        private void 상품명_버튼(object sender, RoutedEventArgs e)
        {
            ssf.IsEnabled = false;
            // Each button passes its setting index through a lambda: 상품명 0, 상품명글꼴 1, 상품명색상 2, 가격글꼴
            // 3, 가격색상 4 and 밝기 5. The index chooses both the combo read in 서브전송 and the command
            // letter.
            Thread th = new Thread(() => 서브전송(0));
            th.Start();
        }

        private void 상품명글꼴_버튼(object sender, RoutedEventArgs e)
        {
            ssf.IsEnabled = false;
            Thread th = new Thread(() => 서브전송(1));
            th.Start();
        }

        private void 상품명색상_버튼(object sender, RoutedEventArgs e)
        {
            ssf.IsEnabled = false;
            Thread th = new Thread(() => 서브전송(2));
            th.Start();
        }

        private void 밝기_버튼(object sender, RoutedEventArgs e)
        {
            ssf.IsEnabled = false;
            Thread th = new Thread(() => 서브전송(5));
            th.Start();
        }

        /// <summary>
        /// Refreshes the port list, so ports attached after start-up can be chosen.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            portload();
        }

        /// <summary>
        /// In mode 1 only the mode frame is sent, so the range and brightness inputs are disabled;
        /// radio1_Checked enables them again.
        /// </summary>
        private void radio2_Checked(object sender, RoutedEventArgs e)
        {
            box2.IsEnabled = false;
            box3.IsEnabled = false;
            combo2.IsEnabled = false;
            combo3.IsEnabled = false;
        }

        private void radio1_Checked(object sender, RoutedEventArgs e)
        {
            box2.IsEnabled = true;
            box3.IsEnabled = true;
            combo2.IsEnabled = true;
            combo3.IsEnabled = true;
        }

        private void 가격글꼴_버튼(object sender, RoutedEventArgs e)
        {
            ssf.IsEnabled = false;
            Thread th = new Thread(() => 서브전송(3));
            th.Start();
        }

        private void 가격색상_버튼(object sender, RoutedEventArgs e)
        {
            ssf.IsEnabled = false;
            Thread th = new Thread(() => 서브전송(4));
            th.Start();
        }
    }
}
