/*
 * Drives a serial camera from a form and finds skin-coloured regions in each frame. After OPEN
 * configures the port and camera, the 50 ms timer calls getPicture while the flag reads START.
 * getPicture sends a frame request, reads 9600 bytes of packed Cb Y Cr Y data, converts it to BGR
 * in rgbValues, and builds a 0/255 skin mask in work. The mask passes through one dilation and two
 * erosions (work2, work3, work4). border8 then labels and traces each region's outline into work5,
 * and drawRed paints the labels red before the pixels are copied into the locked bitmap. All
 * buffers are fields reused for every frame.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Drawing.Imaging;
using System.Runtime.InteropServices ;

namespace ZalreRia

{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Holds "START" or "STOP"; a tick only grabs a frame on "START", and getPicture clears it
        /// while a frame is in progress.
        /// </summary>
        String statusFlag;
        int length;
        int pictureWidth;
        int pictureHeight;
        Bitmap bmp;
        Rectangle rect;
        BitmapData bmpData;
        IntPtr ptr;
        int numBytes;
        byte[] rgbValues ;
        byte[] rcvTemp;
        byte[] oldValue= new byte[9600];
        /// <summary>
        /// Pipeline masks indexed [row, column], each 60 by 80: work is the raw skin mask, work2 to
        /// work4 are the morphology stages, and work5 holds the border labels.
        /// </summary>
        byte[,] work;
        byte[,] work2;
        byte[,] work3;
        byte[,] work4;
        byte[,] work5;
        /// <summary>
        /// Scratch 3x3 neighbourhood filled by get9Pix and read at once by its caller, so it is
        /// only valid until the next get9Pix call.
        /// </summary>
        byte[] p9;
        /// <summary>
        /// Current search direction of drawBorder8, a code from 0 to 7.
        /// </summary>
        int borderDir;
        int borderNum;
        /// <summary>
        /// Outline length per label, indexed by borderNum.
        /// </summary>
        int [] borderLength;

        public Form1()
        {
            InitializeComponent();

            serialPort1.BaudRate = 460800;
            // This name is only a default; OPEN replaces it with the text box value before
            // opening.
            serialPort1.PortName ="COM40";
            serialPort1.ReadBufferSize = 150000;
            
              //表示領域を決める
            pictureBox1.Width = 80;
            pictureBox1.Height = 60;

            // The timer runs from start-up, but ticks do nothing until START is pressed and the
            // port is open.
            timer1.Enabled=true ;
            timer1.Interval=50;

            statusFlag="STOP" ;
            // The received stream has two bytes per pixel: 80 x 60 x 2 = 9600.
            length=9600;
            pictureWidth=80;
            pictureHeight=60;
            // The 24-bit bitmap has three bytes per pixel: 80 x 60 x 3 = 14400. Each row is 240
            // bytes, already a multiple of four, so the bitmap stride has no padding and one flat
            // copy fills it.
            numBytes=pictureWidth*pictureHeight*3;

            bmp = new Bitmap(pictureWidth, pictureHeight);
            rect = new Rectangle(0, 0, bmp.Width, bmp.Height);

            rgbValues = new byte[numBytes];
            rcvTemp = new byte[length];


            // 新しいWidth,Heightを設定
            pictureBox1.Size = new Size(pictureWidth, pictureHeight);

            work = new byte [pictureHeight, pictureWidth];
            work2 = new byte [pictureHeight, pictureWidth];
            work3 = new byte [pictureHeight, pictureWidth];
            work4 = new byte [pictureHeight, pictureWidth];
            work5 = new byte [pictureHeight, pictureWidth];
            
            p9 = new byte[9];
            borderLength = new int[300];



        }

        /// <summary>
        /// Only sets the flag; capture begins on the next tick once the port is open.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            statusFlag="START";
        }

        private void button2_Click(object sender, EventArgs e)
        {
            statusFlag="STOP";
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
         
            // The flag also acts as a busy guard: getPicture sets it to STOP while it runs, so a
            // tick that arrives during a frame does nothing. Before OPEN, START waits for the port.
            if(statusFlag=="START" && serialPort1.IsOpen)
            getPicture();
        }


        private void getPicture()
        {
            
            // Clearing the flag first keeps later ticks from starting another frame; it is set
            // back to START only at the end, so an exception here leaves capture stopped.
            statusFlag="STOP";
            com10();
            //bitmap表示
            pictureBox1.Image = bmp;

            // ビットマップオブジェクトをロックし、ビットマップの画素データを
            // 操作できるようにする。
            bmpData = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // Scan0 receives rgbValues at the end, so the bitmap stays locked until then. The read
            // loop below keeps calling Read because Read may return fewer bytes than requested,
            // and it blocks until a full frame has arrived.
            ptr = bmpData.Scan0;

            //1フレーム分、視聴データをうけるまで待つ
            int received = 0;
            while (received < length) received += serialPort1.Read(rcvTemp, received, length - received);
          
            //通信データからYUVを取り出し、RGB画像にする。
            setYUV();

            //皮膚色抽出
            skinColorDetect();
            
            //8近傍で膨張、収縮
            expand(work,work2);
            // One dilation followed by one erosion fills small gaps and holes; the second erosion
            // then shrinks each region by one more pixel and removes parts narrower than three
            // pixels.
            contract(work2, work3);
            contract(work3, work4);

            //境界線追跡
            border8(work4, work5);

            // Labels from work5 overwrite the camera colours; other pixels keep the converted
            // image.
            drawRed(work5);

            // ロック解除
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, ptr, numBytes);
            // The copy just above must come before the unlock, since Scan0 is only valid while the
            // bits are locked.
            bmp.UnlockBits(bmpData);
            //画像ファイル「再描画」//リフレッシュ
            pictureBox1.Refresh();
            
            statusFlag="START";


        }


        /// <summary>
        /// Each 4-byte group Cb, Y0, Cr, Y1 becomes two pixels that share the chroma pair, so 2400
        /// groups give 4800 = 80 x 60 pixels. They are written as B, G, R triples, the byte order
        /// Format24bppRgb uses in memory. Example: Y 16 with Cb and Cr at 128 gives 0, 0, 0; Y 235
        /// with neutral chroma gives about 254.9 for each channel, stored as 254.
        /// </summary>
        private void setYUV()
        {
             double Cb, Cr, Y, R, G, B;
             int ii = 0;

            for (int counter = 0; counter < length; counter += 4)
            {
                // convert yuv to rgb
                // R = 1.164(Y - 16) + 1.596(Cr - 128)
                // G = 1.164(Y - 16) - 0.391(Cb - 128) - 0.813(Cr - 128)
                // B = 1.164(Y - 16) + 2.018(Cb - 128) 

                Cb = rcvTemp[counter];
                Y = rcvTemp[counter + 1];
                Cr = rcvTemp[counter + 2];
   
                R    = (1.164 * (Y - 16) + 1.596 * (Cr - 128));
                G    = (1.164 * (Y - 16) - 0.391 * (Cb - 128) - 0.813 * (Cr - 128));
                B    = (1.164 * (Y - 16) + 2.018 * (Cb - 128));

                // Only the luma bytes are kept in oldValue.
                oldValue[counter + 1] = rcvTemp[counter + 1];
                // clip keeps each channel within 0..255 before the cast to byte, which would
                // otherwise wrap.
                rgbValues[ii + 2] = (byte)clip(R);
                rgbValues[ii + 1] = (byte)clip(G);
                rgbValues[ii] = (byte)clip(B);
                ii = ii + 3;

                Cb = rcvTemp[counter];
                Cr = rcvTemp[counter + 2];
                Y = rcvTemp[counter + 3];


                R = (1.164 * (Y - 16) + 1.596 * (Cr - 128));
                G = (1.164 * (Y - 16) - 0.391 * (Cb - 128) - 0.813 * (Cr - 128));
                B = (1.164 * (Y - 16) + 2.018 * (Cb - 128));

                oldValue[counter + 3] = rcvTemp[counter + 3];
                rgbValues[ii + 2] = (byte)clip(R);
                rgbValues[ii + 1] = (byte)clip(G);
                rgbValues[ii] = (byte)clip(B);
                ii = ii + 3;

            }
        }


        /// <summary>
        /// Uses one chroma pair per 4-byte group and marks both pixels of that pair, so j steps by
        /// 2 and each row consumes 40 groups, or 160 bytes; ii reaches 9600 after 60 rows. Luma
        /// plays no part, only the hue test.
        /// </summary>
        private void skinColorDetect()
        {
            int ii = 0;
            for (int i = 0; i < pictureHeight; i++)
            {
                for (int j = 0; j < 79; j += 2)
                {
                    //色相、彩度による皮膚色抽出//色相hueで皮膚色の範囲を限定する
                    if ((chkHue(rcvTemp[ii], rcvTemp[ii + 2]) == 1))
                    {
                        
                        work[i, j] = 255;
                        work[i, j + 1] = 255;
                    }
                    else
                    {
                        work[i, j] = 0;
                        work[i, j + 1] = 0;
                    }
                    ii = ii + 4;
                }
                
            }
        }


        /// <summary>
        /// Dilation: a pixel becomes 255 if any of the nine pixels in its 3x3 neighbourhood is 255.
        /// The outer one-pixel ring is always 0, which also keeps get9Pix inside the array.
        /// </summary>
        private void expand(byte[,] w1, byte[,] w2)
        {


            // 3x3のいずれかにデータがあれば、255を代入する

            // 1ピクセルごとに3x3のデータを確認。
            for (int i = 0; i < pictureHeight; i++)
                for (int j = 0; j < pictureWidth; j++)
                {
                    w2[i, j] = 0;
                    if (j == 0 || j == 79 || i == 0 || i == 59) { }
                    else
                    {
                        get9Pix(w1, i, j);
                        for (int p = 0; p < 9; p++)
                        {
                            if (p9[p] == 255)
                            {
                                w2[i, j] = 255;
                                break;
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Erosion: a pixel stays 255 only when all nine pixels of its 3x3 neighbourhood are 255;
        /// the outer ring is always 0. Because contract runs last, foreground pixels lie in rows 1
        /// to 58 and columns 1 to 78, so the neighbour reads in drawBorder8 stay in range.
        /// </summary>
        private void contract(byte[,] w1, byte[,] w2)
        {
            // 3x3のすべてにデータがあれば、255を代入する

            // 1ピクセルごとに3x3のデータを確認。
            for (int i = 0; i < pictureHeight; i++)
                for (int j = 0; j < pictureWidth; j++)
                {
                    w2[i, j] = 0;
                    if (j == 0 || j == 79 || i == 0 || i == 59) { }
                    else
                    {
                        w2[i, j] = 255;
                        get9Pix(w1, i, j);
                        for (int p = 0; p < 9; p++)
                        {
                            if (p9[p] == 0)
                            {
                                w2[i, j] = 0;
                                break;
                            }
                        }
                    }
                }
        }



        /// <summary>
        /// Copies the 3x3 block around (y, x) into p9 row by row, so p9[4] is the centre and p9[1],
        /// p9[3], p9[5] and p9[7] are the up, left, right and down neighbours. Callers must keep y
        /// and x between 1 and the size minus 2.
        /// </summary>
        private void get9Pix(byte[,] w , int y, int x)
        {
             p9[0]=w[y-1,x-1];
             p9[1]=w[y-1,x];
             p9[2]=w[y-1,x+1];
             p9[3]=w[y,x-1];
             p9[4]=w[y,x];
             p9[5]=w[y,x+1];
             p9[6]=w[y+1,x-1];
             p9[7]=w[y+1,x];
             p9[8]=w[y+1,x+1];
        }







        /// <summary>
        /// Nonzero values are border labels from border8. The red channel is 255 minus 20 per
        /// label, so label 1 gives 235 and label 2 gives 215; green and blue are zeroed. ii steps
        /// by 3 in the same row-major order as setYUV.
        /// </summary>
        private void drawRed( byte [,] w )
        {
            int ii=0;
            // データを24bit情報に反映
            for (int i = 0; i < pictureHeight; i++)
                for (int j = 0; j < pictureWidth; j++)
                {
                    if(w[i,j]!=0 )
                    {
                        rgbValues[ii + 2] = (byte)(255-w[i,j]*20);
                        rgbValues[ii+1]=0;
                        rgbValues[ii]=0;
                    }
                    ii = ii + 3;
                }
        

        }
         
        /// <summary>
        /// Returns 1 when the chroma angle, atan2 of Cr-128 over Cb-128 scaled by 180/3.14, lies
        /// strictly between 100 and 150. Example: Cb 100 and Cr 160 give an angle of about 131, so
        /// the pixel counts as skin; neutral 128, 128 gives 0, so it does not.
        /// </summary>
        private int chkHue(double myCb,double myCr)
        {
            int skin=0;
            double cb,cr,direc;
            cb=myCb-128;
            cr=myCr-128;
            direc = Math.Atan2(cr, cb) / 3.14 * 180;
            if(direc>100&&direc<150 )skin=1;
            return skin;
        }
 

        /// <summary>
        /// Samples chroma in rows 20 to 39 and byte offsets 60 to 99 of the 160-byte rows, and
        /// wraps angles into 0..360. Each sample is averaged with the running value, so every step
        /// halves the weight of everything before it and later samples count more. The result goes
        /// to textBox1.
        /// </summary>
        private void getHue()
        {

 
            double hue = 0, cb = 0, cr = 0, direc;

            cb = rcvTemp[20 * 160 + 60 ];
            cr = rcvTemp[20 * 160 + 62 ];
            cb = cb - 128; cr = cr - 128;
            hue = Math.Atan2(cr, cb) / 3.14 * 180;
            if (hue < 0) hue = 360 + hue;


            for (int i = 20; i < 40;i++ )
            {
                for (int j = 60; j < 100; j+=4)
                {
                    cb = rcvTemp[i * 160 + j];
                    cr = rcvTemp[i * 160 + j + 2 ];
                    cb = cb - 128; cr = cr - 128;
                    direc = Math.Atan2(cr, cb) / 3.14 * 180;
                    if (direc < 0) direc = 360 + direc;
                    hue =(hue+direc)/2;
                }

            }

            textBox1.Text = hue.ToString();
        
        }
   

        /// <summary>
        /// Clears work5, then scans the interior for a start pixel: one that is 255, unlabelled,
        /// has a 4-connected foreground neighbour and has 0 to its left, which is a left edge of a
        /// region. Each start gets the next label and is traced by drawBorder8. Traced pixels
        /// become nonzero in w2, so no pixel already on an outline starts another trace. The label
        /// count goes to textBox1.
        /// </summary>
        private void border8(byte[,] w1, byte[,] w2)
        {
            for (int i = 0; i < pictureHeight; i++)
                for (int j = 0; j < pictureWidth; j++)
                    w2[i, j] = 0;


            // The label count restarts at zero each frame.
            borderNum=0; 
            for (int i = 1; i < 59; i++)
                for (int j = 1; j < 79; j++)
                {
                    if (w1[i, j] == 255 && w2[i, j] == 0)
                    {
                        get9Pix(w1, i, j);
                        if (p9[1]==255 || p9[3]==255 || p9[5]==255 || p9[7]==255)
                        {
                            if(w1[i,j-1]==0)
                            {
                                borderNum=borderNum+1;
                                drawBorder8(i, j, w1,w2);
                            }


                        }
                    }
                }



            textBox1.Text = borderNum.ToString();

        }

        /// <summary>
        /// Walks the outline with eight direction codes: 0 down, 1 down-right, 2 right, 3 up-right,
        /// 4 up, 5 up-left, 6 left and 7 down-left. It tests the current direction and tries the
        /// next code when that pixel is background. After a move it restarts two codes back; for
        /// example, a move down (code 0) resumes at 6, left. The walk ends on returning to the
        /// start pixel.
        /// </summary>
        private void drawBorder8(int yy,int xx,byte [,] ww1,byte [,] ww2)
        {
            borderDir=0;
            int NowCol,NowRow,straight,oblique;


            NowCol=xx;NowRow=yy;
            straight=0;oblique=0;
            // The start pixel is labelled at once; every other pixel is labelled when the walk
            // leaves it.
            ww2[ NowRow, NowCol ] =(byte) borderNum;

            do
            {
                switch(borderDir)
                {
                    case 0:
                        if (ww1[ NowRow + 1 ,NowCol ] == 255)
                        {

                            ww2[ NowRow ,NowCol ] = (byte)borderNum;
                            borderDir = 6;
                            straight =straight + 1;
                            NowRow=NowRow+1;
                        }
                        else borderDir = 1;

                        break;
                    case 1:
                        if (ww1[ NowRow + 1 ,NowCol + 1 ] == 255)
                        {
                            ww2[ NowRow ,NowCol ] = (byte)borderNum;
                            borderDir = 7;

                            oblique =oblique + 1;
                            NowRow=NowRow+1;
                            NowCol=NowCol+1;
                        }
                        else borderDir = 2;

                        break;
                    case 2:
                        if (ww1[ NowRow ,NowCol + 1 ] == 255)
                        {
                             ww2[ NowRow ,NowCol ] = (byte)borderNum;
                             borderDir = 0;
                             straight= straight + 1;
                            NowCol=NowCol+1;
                        }
                        else borderDir = 3;

                        break;
                    case 3:
                        if (ww1[  NowRow - 1 ,NowCol + 1 ] == 255)
                        {
                             ww2[ NowRow ,NowCol ] = (byte)borderNum;
                             borderDir = 1;
                             oblique = oblique + 1;
                            NowCol=NowCol+1;
                            NowRow=NowRow-1;
                        }
                        else borderDir = 4;

                        break;
                    case 4:
                        if (ww1[  NowRow - 1 ,NowCol ] == 255)
                        {
                             ww2[ NowRow ,NowCol ] = (byte)borderNum;
                             borderDir = 2;
                             straight =straight + 1;

                            NowRow=NowRow-1;
                        }
                        else borderDir = 5;

                        break;
                    case 5:
                        if (ww1[  NowRow - 1 ,NowCol - 1 ] == 255)
                        {
                             ww2[ NowRow ,NowCol ] = (byte)borderNum;
                             borderDir = 3;
                             oblique = oblique + 1;

                            NowCol=NowCol-1;
                            NowRow=NowRow-1;
                        }
                        else borderDir = 6;

                        break;
                    case 6:
                        if (ww1[ NowRow ,NowCol  - 1] == 255)
                        {
                             ww2[ NowRow ,NowCol ] =(byte) borderNum;
                             borderDir = 4;
                             straight = straight + 1;

                            NowCol=NowCol-1;
                        }
                        else borderDir = 7;

                        break;
                    case 7:
                        if (ww1[ NowRow + 1 ,NowCol  - 1] == 255)
                        {
                             ww2[ NowRow ,NowCol ] = (byte)borderNum;
                             borderDir = 5;
                             oblique = oblique + 1;

                            NowCol=NowCol-1;
                            NowRow=NowRow+1;
                        }
                        else borderDir = 0;

                        break;

                }
            } while (NowCol != xx || NowRow != yy);
            // Axis steps count 1 and diagonal steps about 1.41, in integer arithmetic: 10 straight
            // and 5 diagonal steps give 10 + 705 / 100 = 17.
            borderLength[borderNum] = straight + ((oblique * 141) / 100);
        }



    #region "helper functions"

        //0～255の範囲にクリップする
        private double clip(double myA)
        {
            // Values above 255 become 255 and values below 0 become 0. For example, 300.4 gives
            // 255 and -12 gives 0, while 100.7 is returned unchanged and the caller's cast turns
            // it into 100.
            double temp;

            temp = myA;
            if (myA > 255) temp = 255;
            if (myA < 0) temp = 0;

            return temp;
        }

              #endregion


    #region "serial com"
               /// <summary>
               /// Sends only the first three bytes of the buffer as the per-frame request;
               /// getPicture then expects exactly 9600 bytes back.
               /// </summary>
               private void com10()
               {
                   byte[] sndTemp = new byte[10];

                   sndTemp[0] = 0xAA;
                   sndTemp[1] = 0x01;
                   sndTemp[2] = 0x0A;


                   serialPort1.Write(sndTemp, 0, 3);

               }

               /// <summary>
               /// Reopens the port named in the text box, then sends two configuration commands,
               /// each followed by a 500 ms pause that blocks the UI thread. If Open throws, the
               /// writes that follow do not run.
               /// </summary>
               private void button3_Click(object sender, EventArgs e)
               {
                   // シリアルポートを開いた状態にする
                   // A second OPEN closes the port first, then opens the one named in the box.
                   if (serialPort1.IsOpen) serialPort1.Close();
                   serialPort1.PortName = comTextBox.Text;
                   serialPort1.Open();

                   System.Threading.Thread.Sleep(500);

                   // x フレーム中にnフレーム数見つからないとき、シリアル通信が戻ってこないので、
                   // ストップボタン、リスタートができなくなる。
                   // そのためn=0を送って、自動的に、シリアル通信を戻す。
                   //ストップボタンを位置pcでおしたとき
                   //いまのスクリプトでは n = 10に設定してある。x = 2 デフォルトの状態
                   byte[] sndTemp = new byte[10];
                   sndTemp[0] = 0xAA;
                   sndTemp[1] = 0x03;
                   sndTemp[2] = 0x04;
                   sndTemp[3] = 0xD4;
                   sndTemp[4] = 0x00;
                   // Only the first five bytes of the ten-byte buffer are written.
                   serialPort1.Write(sndTemp, 0, 5);

                   System.Threading.Thread.Sleep(500);


                   // Bmp sendのデフォルト値は 2 、すべてのフレームを送る
                   // パラメータ１、Number of compressed image lines per field　ー＞0xA0(160行) = すべて値（そのままの値）
                   // パラメータ2、Number of compressed image horizontal pixels　　ー＞0x78(120pixel) = すべて値（そのままの値）
                   // byte数　　ー＞0x05(5byte) = すべて値（そのままの値）
                   sndTemp[0] = 0xAA;
                   sndTemp[1] = 0x06;
                   sndTemp[2] = 0x03;
                   sndTemp[3] = 0x00;
                   sndTemp[4] = 0x00;
                   sndTemp[5] = 0xA0;
                   sndTemp[6] = 0x78;
                   sndTemp[7] = 0x05;
                   // Indexes 0 to 7 are all rewritten above, so nothing from the previous command
                   // is sent.
                   serialPort1.Write(sndTemp, 0, 8);

                   //0.5秒待つ
                   System.Threading.Thread.Sleep(500);

               }

    #endregion
    }
}
