// 유가표시기 보드의 대역(stand-in)입니다. 보드의 펌웨어가 아니라, 고급설정 프로그램이 보내는
// 프레임에 보드처럼 응답해서 그 작업들을 시리얼 포트 너머에서 시험할 수 있게 하는 작은 콘솔 프로그램입니다.
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace 표시기보드
{
    class Program
    {
        /// <summary>
        /// 인자: 포트 이름, 보고할 조도(lux, 0..9999).
        /// </summary>
        static void Main(string[] args)
        {
            int lux = Convert.ToInt32(args[1]);
            // 프로그램의 Button_Click_1과 같이 9600 baud, 8 data bits, no parity, one stop bit.
            SerialPort serial1 = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
            serial1.Open();
            List<byte> rx = new List<byte>();
            while (true)
            {
                // 바이트가 나뉘어 도착할 수 있으므로 LF까지 모은 뒤 마지막 11바이트를 한 프레임으로 봅니다.
                // 체크섬 바이트가 0x0A일 수도 있어 11바이트가 모이기 전의 LF는 건너뜁니다.
                rx.Add((byte)serial1.ReadByte());
                if (rx[rx.Count - 1] != 0x0A || rx.Count < 11) continue;
                byte[] rq = rx.GetRange(rx.Count - 11, 11).ToArray();
                rx.Clear();
                byte[] sb = 응답(rq, lux);
                // 응답 11바이트를 한 번에 씁니다.
                serial1.Write(sb, 0, 11);
            }
        }

        static byte[] 응답(byte[] rq, int lux)
        {
            // 받은 7 data bytes로 다시 만든 프레임의 합과 다르거나 CR이 없으면 에러 코드 1입니다.
            byte[] 확인 = 프레임(rq[0], rq[1], rq[2], rq[3], rq[4], rq[5], rq[6]);
            if (확인[7] != rq[7] || 확인[8] != rq[8] || rq[9] != 0x0d)
                return 프레임(rq[0], rq[1], 0x45, 0x30, 0x30, 0x30, 0x31);
            if (rq[2] == 0x57)
            {
                // 쓰기: byte 0은 카드('0' 메인카드, '1'..'9' 서브카드), byte 1은 명령, 3..6이 값입니다.
                Console.WriteLine("카드 " + (char)rq[0] + " 명령 " + (char)rq[1] + " 값 " + System.Text.Encoding.ASCII.GetString(rq, 3, 4));
                return 프레임(rq[0], rq[1], 0x41, rq[3], rq[4], rq[5], rq[6]);
            }
            if (rq[0] == 0x30 && rq[1] == 0x47 && rq[2] == 0x52)
            {
                // 조도는 네 자리 ASCII 숫자로, 높은 자리부터 보냅니다.
                return 프레임(0x30, 0x47, 0x41, (byte)(0x30 + lux / 1000 % 10), (byte)(0x30 + lux / 100 % 10), (byte)(0x30 + lux / 10 % 10), (byte)(0x30 + lux % 10));
            }
            return 프레임(rq[0], rq[1], 0x45, 0x30, 0x30, 0x30, 0x32);
        }

        /// <summary>
        /// 7 data bytes 뒤에 그 16-bit 합(high byte 먼저)과 CR LF를 붙입니다.
        /// </summary>
        static byte[] 프레임(byte b0, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6)
        {
            byte[] sb = { b0, b1, b2, b3, b4, b5, b6, 0, 0, 0x0d, 0x0a };
            UInt16 tsum = 0;
            for (int i = 0; i < 7; i++)
            {
                tsum += sb[i];
            }
            sb[7] = (byte)(tsum / 0x100);
            sb[8] = (byte)(tsum % 0x100);
            return sb;
        }
    }
}
