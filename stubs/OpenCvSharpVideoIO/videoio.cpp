// Stand-in for the VideoCapture part of OpenCvSharpExtern (NuGet OpenCvSharp4.official.runtime.linux-x64):
// that library's FFmpeg is built with --disable-network, so it cannot open rtsp://. The same exported
// functions over Debian's OpenCV videoio, whose FFmpeg backend has network; OpenCvSharp.dll.config maps
// them here (Mono dllmap). Mat arguments are the served library's cv::Mat (same layout in 4.x).
#include <opencv2/videoio.hpp>
typedef cv::VideoCapture VC;
typedef cv::Mat Mat;
typedef cv::_OutputArray OA;
#define ISLEV(Ad, Imza, Govde) extern "C" int videoio_VideoCapture_##Ad Imza { try { Govde; return 0; } catch (...) { return 1; } }
ISLEV(new1, (VC** r), *r = new VC())
ISLEV(new2, (const char* f, int api, VC** r), *r = new VC(f, api))
ISLEV(new3, (int d, int api, VC** r), *r = new VC(d, api))
ISLEV(new4, (const char* f, int api, const int* p, int n, VC** r), *r = new VC(f, api, std::vector<int>(p, p + n)))
ISLEV(new5, (int d, int api, const int* p, int n, VC** r), *r = new VC(d, api, std::vector<int>(p, p + n)))
ISLEV(delete, (VC* o), delete o)
ISLEV(open1, (VC* o, const char* f, int api, int* r), *r = o->open(f, api))
ISLEV(open2, (VC* o, int d, int api, int* r), *r = o->open(d, api))
ISLEV(isOpened, (VC* o, int* r), *r = o->isOpened())
ISLEV(release, (VC* o), o->release())
ISLEV(grab, (VC* o, int* r), *r = o->grab())
ISLEV(retrieve_OutputArray, (VC* o, OA* m, int f, int* r), *r = o->retrieve(*m, f))
ISLEV(retrieve_Mat, (VC* o, Mat* m, int f, int* r), *r = o->retrieve(*m, f))
ISLEV(operatorRightShift_Mat, (VC* o, Mat* m), *o >> *m)
ISLEV(read_OutputArray, (VC* o, OA* m, int* r), *r = o->read(*m))
ISLEV(read_Mat, (VC* o, Mat* m, int* r), *r = o->read(*m))
ISLEV(set, (VC* o, int p, double v, int* r), *r = o->set(p, v))
ISLEV(get, (VC* o, int p, double* r), *r = o->get(p))
ISLEV(setExceptionMode, (VC* o, int e), o->setExceptionMode(e))
ISLEV(getExceptionMode, (VC* o, int* r), *r = o->getExceptionMode())
