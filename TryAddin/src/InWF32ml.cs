/*
 * Wraps a native morphology library: the constructor loads it, opens one lexical dictionary per
 * path, and may attach a user vocabulary to the first; Terminate closes them again. For a word,
 * GetTemplateForWordAndAllForms asks each dictionary in turn for its normal forms (ProcessWord)
 * and remembers in lastFound which one answered. It then expands those forms into every inflected
 * form (GetWordForms) and condenses them into a pattern with one character class per position.
 * Correspond later reuses lastFound and the code page in DefEnc to have the same dictionary
 * inflect a replacement word to match found text, so it depends on an earlier template call. All
 * text crosses the native boundary as zero-terminated single-byte code-page bytes in pinned
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using Word = Microsoft.Office.Interop.Word;

namespace TryAddin
{
    /// <summary>
    /// Holds native handles, so an instance is finished with Terminate; when the constructor throws
    /// its summed status code, it has already closed what it opened and freed the library.
    /// </summary>
    class InWF32ml
    {
        /// <summary>
        /// MAX_OF_HOM is the number of homonym slots handed to WFLexForm, and times 256 bytes the
        /// size of their text buffer; MAX_ALL_FORMS_LEN is the byte size of the buffer WFAllForms
        /// fills.
        /// </summary>
        public const int MAX_OF_HOM = 20, MAX_WORD_LEN = 200, MAX_ALL_FORMS_LEN = 5000;

        //Загрузка/удаление библиотеки InWF32ML.dll 
        //LoadLibrary load dll and return a handler to it.

        private IntPtr hHandle;

        //Идентификаторы открытой/закрытой морфемной библиотеки InWF32ML.dll 

        private IntPtr[] wfIDs;

        /// <summary>
        /// Each import below takes text as an IntPtr to a pinned, zero-terminated byte array in
        /// code page 1251 or 1252, so the CharSet setting has no effect on these parameters; the
        /// callers treat a uint status of 0 as success.
        /// </summary>
        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFInit(ref IntPtr pWfId);

        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFTerminate(IntPtr WfId);

        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFOpenMdt(IntPtr WfId, IntPtr lpspathMdt);

        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFOpenUdr(IntPtr WfId, IntPtr lpspathMdt);

        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFCloseMdt(IntPtr WfId);

        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFCloseUdr(IntPtr WfId);

        /// <summary>
        /// lpwWordHomNum is in/out, and lpHom must point to that many HOM records whose text
        /// pointers already reference writable buffers; ProcessWord sets up that layout.
        /// </summary>
        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFLexForm(IntPtr wfid, IntPtr lpszInputWord, ref uint lpdwMorph, ref ushort lpwWordHomNum,
          IntPtr lpHom);

        /// <summary>
        /// GetWordForms reads lprgszOutputWords as zero-separated strings up to an empty one or the
        /// end of its buffer, and always passes 1 as the last argument.
        /// </summary>
        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFAllForms(IntPtr wfid, IntPtr lpszInputWord, uint iPartOfSpeech, IntPtr lprgszOutputWords, uint bDoFullOutput);

        /// <summary>
        /// The three Correspond variants share one signature; Correspond picks one by teaching
        /// language and reads pnCountMatched zero-separated strings back from lpszWordsMatched.
        /// </summary>
        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFCorrespond(IntPtr wfid, IntPtr lpszInputWord, IntPtr lpszReplaceWord, IntPtr lpszWordToMatch,
           IntPtr lpszWordsMatched, ref int pnCountMatched);

        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFCorrespondEng(IntPtr wfid, IntPtr lpszInputWord, IntPtr lpszReplaceWord, IntPtr lpszWordToMatch,
          IntPtr lpszWordsMatched, ref int pnCountMatched);

        [DllImport("InWF32ML.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern uint WFCorrespondUkr(IntPtr wfid, IntPtr lpszInputWord, IntPtr lpszReplaceWord, IntPtr lpszWordToMatch,
         IntPtr lpszWordsMatched, ref int pnCountMatched);

        /// <summary>
        /// The handle is kept in hHandle and released with FreeLibrary, either in Terminate or when
        /// the constructor fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr FreeLibrary(IntPtr lpHandle);

        //string [] lexPaths - отдельного пути к каждому dic-словарю
        public InWF32ml(string dllPath, string[] lexPaths, string vocPath, short obrizoLID, short obrizoUILID, bool calledFromReplace)
        {
            hHandle = LoadLibrary(dllPath);

            // One handle per lexical dictionary; index 0 also carries the user vocabulary, and
            // lastFound holds the index of the dictionary that recognized the last word.
            wfIDs = new IntPtr[lexPaths.Length];

            // Status codes from every init and open call are summed, so a nonzero code from any of
            // them leaves the total nonzero and triggers the cleanup below.
            uint morfCode = 0;

            for (int i = 0; i < lexPaths.Length; i++)
            {
                //Инициализация первой морфемной библиотеки из набора
                morfCode += WFInit(ref wfIDs[i]);

                //Загрузка первой морфемной библиотеки из набора
                byte[] pathAnsi = new byte[lexPaths[i].Length + 1];
                //wchar_t -> char 
                GetPath(ref pathAnsi, lexPaths[i], obrizoUILID);
                pathAnsi[lexPaths[i].Length] = 0; //bad solution здесь был пробел
                // The array is pinned only for the WFOpenMdt call. A size of length + 1 is enough
                // because code pages 1251 and 1252 use one byte per character, which leaves the
                // last byte as the terminator.
                GCHandle pin = GCHandle.Alloc(pathAnsi, GCHandleType.Pinned);
                IntPtr buffer = pin.AddrOfPinnedObject();

                morfCode += WFOpenMdt(wfIDs[i], buffer);
                pin.Free();
            }

            // Stored so ReopenUserVoc can reopen the same file later.
            vocUserPath = vocPath;
            //Загрузка первой словарь пользователя из набора
            if ((morfCode == 0) && (vocPath.Length > 1) && (vocPath.ToLower().EndsWith(".voc")))
            {
                // The user vocabulary is opened only when every dictionary opened cleanly and the
                // path ends in .voc, compared case-insensitively; it is attached to the first
                // dictionary handle.
                byte[] pathAnsi = new byte[vocPath.Length + 1];
                //wchar_t -> char  
                GetPath(ref pathAnsi, vocPath, obrizoUILID);
                pathAnsi[vocPath.Length] = 0; //bad solution здесь был пробел
                GCHandle pin = GCHandle.Alloc(pathAnsi, GCHandleType.Pinned);
                IntPtr buffer = pin.AddrOfPinnedObject();

                morfCode += WFOpenUdr(wfIDs[0], buffer);
                pin.Free();
            }

            // On failure every handle that WFInit set is closed and terminated, the library is
            // freed, and the summed status becomes the exception message; e.g. codes 0 and 3 from
            // two dictionaries give the message 3.
            if (morfCode > 0)
            {
                for (int i = 0; i < lexPaths.Length; i++)
                    if (wfIDs[i] != IntPtr.Zero)
                    {
                        //Закрытие первой морфемной библиотеки из набора
                        WFCloseMdt(wfIDs[i]);
                        //Выгрузка первой морфемной библиотеки из памяти 
                        WFTerminate(wfIDs[i]);
                    }

                FreeLibrary(hHandle);

                throw new Exception(morfCode.ToString());
            }

            // Set only after success: teachLID selects the Correspond variant and the be rule, and
            // uiLID selects the code page for file paths.
            teachLID = obrizoLID;

            uiLID = obrizoUILID;

            doingReplace = calledFromReplace;
        }

        /// <summary>
        /// Closes the user vocabulary on the first handle and reopens it from the stored path; if
        /// that path is not a .voc file the vocabulary stays closed, and a nonzero open status
        /// throws BadUserDic.
        /// </summary>
        public void ReopenUserVoc()
        {
            WFCloseUdr(wfIDs[0]);

            if ((vocUserPath.Length > 1) && (vocUserPath.ToLower().EndsWith(".voc")))
            {
                byte[] pathAnsi = new byte[vocUserPath.Length + 1];
                //wchar_t -> char  
                GetPath(ref pathAnsi, vocUserPath, uiLID);
                pathAnsi[vocUserPath.Length] = 0; //bad solution здесь был пробел
                GCHandle pin = GCHandle.Alloc(pathAnsi, GCHandleType.Pinned);
                IntPtr buffer = pin.AddrOfPinnedObject();

                uint code = WFOpenUdr(wfIDs[0], buffer);
                pin.Free();
                if (code != 0)
                    throw new Exception("BadUserDic");
            }
        }

        /// <summary>
        /// Encodes path in code page 1251 for Russian and 1252 otherwise, writing from index 0.
        /// sPath must be at least as long as the encoded bytes or CopyTo throws. Bytes beyond them
        /// are left as they were, so callers size a new array at length + 1 to keep a zero
        /// terminator.
        /// </summary>
        public static void GetPath(ref byte[] sPath, string path, short obrizoLID)
        {
            Encoding encAnsi = Encoding.GetEncoding(obrizoLID == ObrizoConst.LANGID_RU ? 1251 : 1252);
            encAnsi.GetBytes(path).CopyTo(sPath, 0);
        }

        /// <summary>
        /// teachLID is the language of the dictionaries; uiLID only chooses the encoding of file
        /// paths.
        /// </summary>
        private short teachLID, uiLID;

        //Закрытие морфемных библиотек из набора InWF32ML.dll

        public void Terminate()
        {
            // On handle 0 the user vocabulary is closed before its dictionary; each dictionary is
            // then closed and terminated in index order, and the library is freed only after the
            // last WF call.
            for (int i = 0; i < wfIDs.Length; i++)
            {
                if (i == 0)
                {
                    //Закрытие словаря пользователя
                    WFCloseUdr(wfIDs[0]);
                }

                //Закрытие словаря
                //Закрытие первой библиотеки из набора
                WFCloseMdt(wfIDs[i]);
                //Выгрузка первой морфемной библиотеки из памяти 
                WFTerminate(wfIDs[i]);

            }
            //Освобождение InWF32ML.dll 
            FreeLibrary(hHandle);
        }

        private string vocUserPath;

        /// <summary>
        /// Code page for word text, set by GetTemplateForWordAndAllForms from the word's language
        /// and reused by ProcessWord, GetWordForms and Correspond; Correspond relies on an earlier
        /// template call having set it.
        /// </summary>
        ushort DefEnc;

        //проверка написания
        //Первый шаг: определение основной словарной формы
        [StructLayout(LayoutKind.Sequential)]
        public struct HOM
        {
            /// <summary>
            /// Points to a 256-byte slot in ProcessWord's results buffer, where the native call
            /// writes the normal form.
            /// </summary>
            public IntPtr lpszLexWordForm;
            /// <summary>
            /// Cast to WFPOS and later passed back to WFAllForms.
            /// </summary>
            public uint iPartOfSpeech; // part of speech 
            public uint dwHighWordId;  // Слово можно унивоцно идентифицировать
            public uint dwLowWordId;   //парой 32-разрядных идентификаторов
        };

        /// <summary>
        /// The numeric values have to match the library's part-of-speech codes, since they are cast
        /// directly from HOM.iPartOfSpeech and passed back to WFAllForms.
        /// </summary>
        public enum WFPOS
        {
            wfnoun = 0,
            wfadject = 1,
            wfverb = 2,
            wfauxil = 3,
            wfprepos = 4,
            wfpronoun = 5,
            wfnumber = 6,
            wfabbr_with_period = 7,
            wfparticiple = 8,    //причастие
            wfinterjection = 9,
            wfadverb = 10,
            wfparenthesis = 11,
            wfconjunction = 12,
            wfparticle = 13,
            wfinterrogative = 14
        };

        /// <summary>
        /// One normal form of the input word with its part of speech, as ProcessWord returns it.
        /// </summary>
        public struct WordPos
        {
            public string word;
            public WFPOS pos;
        }

        /// <summary>
        /// Returns an empty string and leaves allWordForms unchanged when no dictionary knows the
        /// word; otherwise allWordForms receives every inflected form and the result is the pattern
        /// from CreateTemplate.
        /// </summary>
        public string GetTemplateForWordAndAllForms(string sWord, short language, bool useYo, ref string [] allWordForms)
        {
            string sTemplate = "";

            //Выбор кодовой страницы для данного языка
            DefEnc = (ushort)(language == ObrizoConst.LANGID_RU || language == ObrizoConst.LANGID_UA ? 1251 : 1252);

            // Also sets lastFound, which GetWordForms and later Correspond use.
            WordPos[] iWords = ProcessWord(sWord);

            if (iWords != null)
            {
                // Only Russian normal forms are deduplicated, so neighbouring entries that differ
                // just in case or in е versus ё are expanded once.
                if (language == ObrizoConst.LANGID_RU)
                {
                    LeaveUniqueWordForms(ref iWords);
                }

                allWordForms = GetAllWordForms(iWords);

                sTemplate = CreateTemplate(allWordForms, useYo);
            }

            return sTemplate;
        }

        /// <summary>
        /// Builds one bracketed class for each leading position shared by all forms, at most six,
        /// listing every letter seen there in both cases, then appends * and wraps the result in
        /// &lt; and &gt;. For example, лес and леса with useYo false give a minimum length of 3 and
        /// the pattern &lt;[лЛ][еЕёЁ][сС]*&gt;.
        /// </summary>
        private string CreateTemplate(string[] allWordForms, bool useYo)
        {
            //Получение списка всех словоформ найденного слова
            string sTemplate = "";

            // Cloned so that the ё-to-е folding, sorting and deduplication in MergeArray leave the
            // caller's allWordForms as it was.
            string[] copyWordForms = (string[])allWordForms.Clone();

            int maxLen = MergeArray(ref copyWordForms, useYo);

            // An empty list, or one holding only -, yields 999 here, so the loop below skips every
            // form and the result is <*>.
            if (maxLen > 6)
            {
                maxLen = 6;
            }

            //Составление шаблона:
            for (int iPos = 0; iPos < maxLen; iPos++)
            {
                string strPos = "";
                foreach (string wordForm in copyWordForms)
                {
                    if (wordForm != "-") //неизменяемые слова не рассматриваются
                        if (wordForm[iPos] == '-')
                        {
                            // A hyphen inside a form at this position ends the pattern: iPos jumps
                            // past maxLen, but characters already collected for this position are
                            // still appended below.
                            iPos = 999;
                            break;
                        }
                        else
                            if (strPos.IndexOf(wordForm[iPos]) == -1)
                        {
                            //"рРаАиИсСеЕ"
                            strPos = strPos + wordForm[iPos];
                            // Each letter is added together with its opposite case, so a later
                            // form with the same letter in either case is found by IndexOf and
                            // adds nothing.
                            if (char.IsLower(wordForm[iPos]))
                                strPos = strPos + char.ToUpper(wordForm[iPos]);
                            else strPos = strPos + char.ToLower(wordForm[iPos]);

                            //если буква "е" и яфикация отключена, добавляем "ё"
                            if ((char.ToLower(wordForm[iPos]) == 'е') && (!useYo))
                                strPos += "ёЁ";

                            if ((char.ToLower(wordForm[iPos]) == 'ё') && (!useYo))
                                strPos += "еЕ";
                        }
                }

                // A position where every form was skipped adds no bracket.
                if (strPos.Length > 0)
                    sTemplate = sTemplate + "[" + strPos + "]";
            }

            return "<" + sTemplate + "*>";
        }

        /// <summary>
        /// Folds ё into е when useYo is false, sorts, removes duplicates, and returns the shortest
        /// length among forms other than -, or 999 when there is none; that value bounds the
        /// positions CreateTemplate indexes in every form.
        /// </summary>
        private int MergeArray(ref string[] wordForms, bool useYo)
        {
            for (int i = 0; (i < wordForms.Length) && (!useYo); i++)
            {
                wordForms[i] = wordForms[i].Replace('ё', 'е').Replace('Ё', 'Е');
            }

            Array.Sort(wordForms);

            // The set removes duplicates; the order of newForms changes only the order of letters
            // inside a bracket, not which characters the pattern accepts.
            HashSet<string> hs = new HashSet<string>(wordForms);
            string[] newForms = new string[hs.Count];
            hs.CopyTo(newForms);
            wordForms = newForms;

            //Get minimum length of forms
            int minLen = 999;
            foreach (string wordForm in wordForms)
                if ((wordForm != "-") && (minLen > wordForm.Length))
                    minLen = wordForm.Length;

            return minLen;
        }

        //Flag to detect "be" words
        public bool toBeDetected = false;
        /// <summary>
        /// Set from the constructor's calledFromReplace; only with the US teaching language does it
        /// enable the be rule in GetAllWordForms, and toBeDetected is never cleared in this class.
        /// </summary>
        bool doingReplace = false;

        //Формирование перечня всех словоформ для словоформы sWord
        private string[] GetAllWordForms(WordPos[] words)
        {
            // The forms of each normal form are appended in turn, so homonyms with different parts
            // of speech all contribute, and any duplicates are left for MergeArray to remove.
            string[] allForms = new string[0];
            foreach (WordPos word in words)
            {
                // For English replace operations the verb be is not expanded; only toBeDetected is
                // set, so its forms stay out of both the list and the template.
                if ((teachLID == ObrizoConst.LANGID_US) && 
                    (doingReplace) && (word.word.ToLower() == "be") && (word.pos == WFPOS.wfverb))
                    toBeDetected = true;
                else
                {
                    string[] wordForms = GetWordForms(word);
                    // The array grows by each batch, and the new forms are copied to its tail.
                    Array.Resize(ref allForms, allForms.Length + wordForms.Length);
                    wordForms.CopyTo(allForms, allForms.Length - wordForms.Length);
                }
            }

            return allForms;
        }

        //Номер найденного словаря(из множества)
        int lastFound = 0;

        //Формирование слов для замены
        public string [] Correspond(string wordFind, string wordReplace, string foundText)
        {
            // count is written by the native call; if teachLID is none of the three languages, no
            // call is made, count stays 0 and an empty array is returned.
            int count = 0;

            string [] wordMatched = null;

            // Each input buffer is one byte longer than its text; the quote replacements keep the
            // length and the code page is single-byte, so the final zero of the new array stays as
            // the terminator.
            byte[] pSrcOW = new byte[wordFind.Length + 1];
            byte[] pDstOW = new byte[wordReplace.Length + 1];
            byte[] pWordToMatch = new byte[foundText.Length + 1];
            // A fixed 4096-byte output that receives count zero-separated strings back to back.
            byte[] resultNewWord = new byte[4096];

            // Uses DefEnc as left by the last GetTemplateForWordAndAllForms call and the
            // dictionary in lastFound, so Correspond has to follow a template call.
            Encoding encAnsi = Encoding.GetEncoding(DefEnc);
            // Typographic single quotes become ASCII apostrophes in the find word, the replace
            // word and the found text.
            encAnsi.GetBytes(wordFind.Replace('’', '\'').Replace('‘', '\'')).CopyTo(pSrcOW, 0);
            encAnsi.GetBytes(wordReplace.Replace('’', '\'').Replace('‘', '\'')).CopyTo(pDstOW, 0);
            //сохраняем регистр символов слова на яфикацию
            encAnsi.GetBytes(foundText.ToLower().Replace('’', '\'').Replace('‘', '\'')).CopyTo(pWordToMatch, 0);

            // The native call writes into resultNewWord, so the buffers are pinned until it returns.
            GCHandle[] pins = { GCHandle.Alloc(pSrcOW, GCHandleType.Pinned), GCHandle.Alloc(pDstOW, GCHandleType.Pinned),
                                GCHandle.Alloc(pWordToMatch, GCHandleType.Pinned), GCHandle.Alloc(resultNewWord, GCHandleType.Pinned) };
            switch (teachLID)
            {
                case ObrizoConst.LANGID_RU:
                    // The returned status is not read; only count and the output buffer are used.
                    WFCorrespond(wfIDs[lastFound], Marshal.UnsafeAddrOfPinnedArrayElement(pSrcOW, 0),
                               Marshal.UnsafeAddrOfPinnedArrayElement(pDstOW, 0),
                               Marshal.UnsafeAddrOfPinnedArrayElement(pWordToMatch, 0),
                               Marshal.UnsafeAddrOfPinnedArrayElement(resultNewWord, 0), ref count);
                    break;
                case ObrizoConst.LANGID_US:
                    WFCorrespondEng(wfIDs[lastFound], Marshal.UnsafeAddrOfPinnedArrayElement(pSrcOW, 0),
                               Marshal.UnsafeAddrOfPinnedArrayElement(pDstOW, 0),
                               Marshal.UnsafeAddrOfPinnedArrayElement(pWordToMatch, 0),
                               Marshal.UnsafeAddrOfPinnedArrayElement(resultNewWord, 0), ref count);
                    break;
                case ObrizoConst.LANGID_UA:
                    WFCorrespondUkr(wfIDs[lastFound], Marshal.UnsafeAddrOfPinnedArrayElement(pSrcOW, 0),
                               Marshal.UnsafeAddrOfPinnedArrayElement(pDstOW, 0),
                               Marshal.UnsafeAddrOfPinnedArrayElement(pWordToMatch, 0),
                               Marshal.UnsafeAddrOfPinnedArrayElement(resultNewWord, 0), ref count);
                    break;
            }
            // The buffers are unpinned right after the call, and the output is then parsed from
            // the managed array.
            foreach (GCHandle pin in pins) pin.Free();

            wordMatched = new string[count];

            int position = 0;
            // Each string runs to its zero byte and the next one starts just after it; e.g. the
            // bytes a, b, zero, c, zero with count 2 give ab and c.
            for (int i = 0; i < count; i++)
            {
                int len = StrLength(resultNewWord, position);

                var chars = encAnsi.GetChars(resultNewWord, position, len);
                wordMatched[i] = new string(chars);

                position += len + 1;
            }

            // Entries equal to - are dropped, so the returned array can be shorter than count.
            RemoveMissingForms(ref wordMatched);

            return wordMatched;
        }

        /// <summary>
        /// Compacts in place by shifting later entries left over each -, stepping i back to re-test
        /// the entry shifted in, then trims the array; e.g. a, -, -, b becomes a, b.
        /// </summary>
        public static void RemoveMissingForms(ref string [] result)
        {
            int newLen = result.Length;

            for (int i = 0; i < newLen; i++)
            {
                if (result[i] == "-")
                {
                    for (int j = i; j < newLen - 1; j++)
                        result[j] = result[j + 1];
                    newLen--;
                    i--;
                }
            }

            Array.Resize(ref result, newLen);
        }

        //Формирование перечня всех словоформ слова lpszInputWord
        private string[] GetWordForms(WordPos word)
        {
            string[] forms = new string[0];

            //Буфер для возвращаемого набора словоформ
            byte[] resultForms = new byte[MAX_ALL_FORMS_LEN];

            // The input is encoded with DefEnc and given one extra zero byte as terminator; unlike
            // the path buffers, it is sized from the encoded byte count.
            byte[] buffer = System.Text.Encoding.GetEncoding(DefEnc).GetBytes(word.word);

            byte[] lpszInputWord = new byte[buffer.Length + 1];

            buffer.CopyTo(lpszInputWord, 0);

            GCHandle pinInput = GCHandle.Alloc(lpszInputWord, GCHandleType.Pinned), pinForms = GCHandle.Alloc(resultForms, GCHandleType.Pinned);
            // Asks the dictionary that recognized the word for all forms of this normal form and
            // part of speech; a nonzero status throws GetWordForms after the buffers are unpinned.
            uint result = WFAllForms(wfIDs[lastFound], Marshal.UnsafeAddrOfPinnedArrayElement(lpszInputWord, 0),
                (uint)word.pos, Marshal.UnsafeAddrOfPinnedArrayElement(resultForms, 0), 1);
            pinInput.Free();
            pinForms.Free();

            if (result != 0)
                throw new Exception("GetWordForms");

            // Reads zero-separated strings until an empty one or the end of the 5000-byte buffer;
            // StrLength keeps each scan within the array.
            int pos = StrLength(resultForms, 0);
            int posChar = 0;
            while (pos > 0)
            {
                var chars = Encoding.GetEncoding(DefEnc).GetChars(resultForms, posChar, pos);
                string words = new string(chars);

                posChar = posChar + pos + 1;
                pos = StrLength(resultForms, posChar);

                // A string is kept when end of article is absent or starts at index 0, and dropped
                // when the phrase appears later in it.
                if (words.IndexOf("end of article") <= 0)
                {
                    Array.Resize(ref forms, forms.Length + 1);
                    forms[forms.Length - 1] = words;
                }
            }

            return forms;
        }

        /// <summary>
        /// Counts bytes from nStart up to the first zero or the end of the array, returning 0 when
        /// nStart is at or past the end.
        /// </summary>
        private int StrLength(byte[] sString, int nStart)
        {
            int i = 0;
            while ((sString.Length > (nStart + i)) && (sString[nStart + i] != 0))
                ++i;
            return i;
        }

        /// <summary>
        /// Removes an entry when it equals its predecessor in part of speech and in spelling,
        /// ignoring case and treating ё as е. Only neighbours are compared, so equal entries with
        /// another between them both stay. For example, всё followed by все, both pronouns,
        /// collapse to всё.
        /// </summary>
        private void LeaveUniqueWordForms(ref WordPos[] words)
        {
            //check here for double or triple forms
            int res = words.Length;

            for (int i = 0; i < res - 1; i++)
            {
                if (words[i].pos == words[i + 1].pos)
                {
                    string w1 = words[i].word.ToLower().Replace('ё', 'е');
                    string w2 = words[i + 1].word.ToLower().Replace('ё', 'е');
                    if (w1.Equals(w2))
                    {
                        for (int j = i + 1; j < res - 1; j++)
                            words[j] = words[j + 1];

                        res--;
                        // i is stepped back so the entry shifted into i + 1 is compared with the
                        // same predecessor.
                        i--;
                    }
                }
            }

            Array.Resize(ref words, res);
        }

        //Анализ катодировки слова
        private WordPos[] ProcessWord(string sWord)
        {
            // Stays null when no dictionary finds the word, which GetTemplateForWordAndAllForms
            // treats as an unknown word.
            WordPos[]  WordHom = null;

            // Twenty homonym records, each given a pointer to its own 256-byte slot in results
            // before the call.
            HOM[] lpHom = new HOM[MAX_OF_HOM];

            //***Определение основной словарной формы
            ushort homCount = MAX_OF_HOM;
            //Количество морфо-синтаксических вариантов словоформы

            //Типы морфо-синтаксических вариантов словоформы
            uint pdwMorph = 1;  //This option returns only primary normal forms of the word.

            //Определение основной словарной формы 

            byte[] orgStr = Encoding.GetEncoding(DefEnc).GetBytes(sWord);

            byte[] pszInputWord = new byte[orgStr.Length + 1];

            orgStr.CopyTo(pszInputWord, 0);

            pszInputWord[orgStr.Length] = 0;

            //fixed len array
            byte[] results = new byte[MAX_OF_HOM * 256];
            // lpHom points into results, and the native call writes there: both stay pinned
            // until the dictionaries have been tried.
            GCHandle[] pins = { GCHandle.Alloc(pszInputWord, GCHandleType.Pinned), GCHandle.Alloc(results, GCHandleType.Pinned),
                                GCHandle.Alloc(lpHom, GCHandleType.Pinned) };

            // This loop also leaves homCount equal to MAX_OF_HOM, the slot count the first
            // WFLexForm call expects.
            for (homCount = 0; homCount < MAX_OF_HOM; homCount++)
            {
                lpHom[homCount].lpszLexWordForm = Marshal.UnsafeAddrOfPinnedArrayElement(results, homCount * 256);
                lpHom[homCount].iPartOfSpeech = 0;
                lpHom[homCount].dwHighWordId = 0;
                lpHom[homCount].dwLowWordId = 0;
            }

            IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(pszInputWord, 0);
            IntPtr lpHomBuffer = Marshal.UnsafeAddrOfPinnedArrayElement(lpHom, 0);

            uint result = 0;

            // Dictionaries are tried in index order, and the first one that returns homonyms is
            // used.
            for (int i = 0; i < wfIDs.Length; i++)
            {
                // homCount is in/out: it goes in as the slot count and comes back as the number
                // of homonyms found; pdwMorph is likewise overwritten, which is why both are
                // restored before the next dictionary is tried.
                result += WFLexForm(wfIDs[i], buffer, ref pdwMorph, ref homCount, lpHomBuffer);

                //the word found
                if (result == 0 && homCount > 0)
                {
                    // Each normal form is read from its slot up to the first zero byte and decoded
                    // with DefEnc.
                    WordHom = new WordPos[homCount];
                    for (int j = 0; j < homCount; j++)
                    {
                        int len = 0;
                        while(results[j*256 + len] != 0) len++;

                        var chars = Encoding.GetEncoding(DefEnc).GetChars(results, j * 256, len);
                        WordHom[j].word = new string(chars);
                        WordHom[j].pos = (WFPOS)lpHom[j].iPartOfSpeech;
                    }

                    // Records which dictionary answered, so later form generation and Correspond
                    // use the same one.
                    lastFound = i;

                    break;
                }
                else if (result != 0)
                {
                    // A nonzero status unpins the buffers and throws ProcessWord without trying
                    // the remaining dictionaries.
                    foreach (GCHandle pin in pins) pin.Free();
                    throw new Exception("ProcessWord");
                }
                else
                {
                    //restore input values
                    homCount = MAX_OF_HOM;
                    pdwMorph = 1;
                }
            }
            // Reached after a match, or after every dictionary returned no homonyms.
            foreach (GCHandle pin in pins) pin.Free();

            return WordHom;
        }
    }
}
