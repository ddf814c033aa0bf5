/*
 * Wraps a native teaching library for one session. The constructor loads it from dllPath, starts a
 * session and opens the Mdt file at lexPath and the Udr file at vocPath. TeachDialogShow hands one
 * word to the library's dialog. Terminate closes the Udr, then the Mdt, ends the session and
 * releases the library. Every string crosses as zero-terminated ANSI bytes, pinned only for the
 * length of one call. There is no finalizer, so Terminate is what frees the session.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TryAddin
{
    /// <summary>
    /// Teaches a word to the user dictionary through the suite's teaching library Inte32ML.dll.
    /// </summary>
    class RunTeachDialog
    {
        /// <summary>
        /// Each entry point returns 0 on success; the constructor and TeachDialogShow treat any
        /// other value as failure.
        /// </summary>
        [DllImport("Inte32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint TEInit(ref IntPtr pTeId);

        [DllImport("Inte32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint TETerminate(IntPtr TeId);

        [DllImport("Inte32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint TEOpenMdt(IntPtr TeId, IntPtr lpszPathMdt);

        [DllImport("Inte32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint TEOpenUdr(IntPtr TeId, IntPtr lpszPathUdr);

        [DllImport("Inte32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint TECloseMdt(IntPtr TeId);

        [DllImport("Inte32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint TECloseUdr(IntPtr TeId);

        //Диалог обучения: слово добавляется в словарь пользователя, pLearned - признак успеха
        [DllImport("Inte32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint TETeachDialog(IntPtr TeId, IntPtr lpszWord, ushort wUILang, ushort wLang, ref uint pLearned);

        private IntPtr hHandle;
        private IntPtr teId;
        /// <summary>
        /// uiLID sets the dialog language and the code page of the file paths. teachLID is the
        /// language taught and sets the code page of the word.
        /// </summary>
        private short uiLID, teachLID;

        public RunTeachDialog(string dllPath, string lexPath, string vocPath, short obrizoUILID, short obrizoLID)
        {
            hHandle = InWF32ml.LoadLibrary(dllPath);
            uiLID = obrizoUILID;
            teachLID = obrizoLID;

            // Codes are summed, so any failing step makes the total nonzero. The exception carries
            // only the sum: 0 + 3 + 0 gives "3" without saying which call failed.
            uint code = TEInit(ref teId);
            // The pins are freed right after the open calls return, so the library must not hold
            // on to these pointers.
            GCHandle lex = GCHandle.Alloc(Ansi(lexPath, uiLID), GCHandleType.Pinned), voc = GCHandle.Alloc(Ansi(vocPath, uiLID), GCHandleType.Pinned);
            code += TEOpenMdt(teId, lex.AddrOfPinnedObject());
            code += TEOpenUdr(teId, voc.AddrOfPinnedObject());
            lex.Free();
            voc.Free();
            if (code != 0)
            {
                // The caller gets no object when the constructor throws, so the session and
                // library are released here first.
                Terminate();
                throw new Exception(code.ToString());
            }
        }

        //wchar_t -> char, с завершающим нулём
        private static byte[] Ansi(string s, short lid)
        {
            // Code page 1251 for the RU and UA language IDs, 1252 for any other.
            Encoding encAnsi = Encoding.GetEncoding(lid == ObrizoConst.LANGID_RU || lid == ObrizoConst.LANGID_UA ? 1251 : 1252);
            byte[] bytes = encAnsi.GetBytes(s);
            // Grows the array by one zero byte: "dom" in code page 1252 becomes 64 6F 6D 00.
            Array.Resize(ref bytes, bytes.Length + 1);
            return bytes;
        }

        /// <summary>
        /// Shows the teaching dialog for the word; true when the word was learned.
        /// </summary>
        public bool TeachDialogShow(string word)
        {
            uint learned = 0;
            GCHandle bytes = GCHandle.Alloc(Ansi(word, teachLID), GCHandleType.Pinned);
            uint code = TETeachDialog(teId, bytes.AddrOfPinnedObject(), (ushort)uiLID, (ushort)teachLID, ref learned);
            bytes.Free();
            return code == 0 && learned != 0;
        }

        public void Terminate()
        {
            // teId is zeroed below, so a second call skips the close calls.
            if (teId != IntPtr.Zero)
            {
                TECloseUdr(teId);
                TECloseMdt(teId);
                TETerminate(teId);
                teId = IntPtr.Zero;
            }
            InWF32ml.FreeLibrary(hHandle);
        }
    }
}
